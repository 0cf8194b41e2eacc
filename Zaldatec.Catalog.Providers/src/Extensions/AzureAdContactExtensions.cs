/*
 * Maps an Azure AD user onto a vCard in the shape the Active Directory provider produces. The one
 * extension method builds a dictionary of attribute names and copies it into Values with nulls
 * turned into empty strings. It then sets the name fields, adds the email and phones only when
 * present, and always adds one address.
 */
using System.Collections.Generic;
using System.Linq;
using Zaldatec.Catalog.Providers.Model;

namespace Zaldatec.Catalog.SyncService.SyncWorkers.Extensions
{
    public static class AzureAdContactExtensions
    {
        /// <summary>
        /// Converts an Azure AD user to a contact as the Active Directory provider reads one: its Values hold every
        /// attribute under its Active Directory name (Azure AD's objectId under "objectid"), empty when Azure AD has none,
        /// so that ExternalContactIdAdField and ContactFieldsMapping find the attributes they name.
        /// </summary>
        public static vCard ToVCard(this AzureAdContact contact)
        {
            // Keys are lower-case Active Directory attribute names. Collection initializers call
            // Add, so a repeated key would throw ArgumentException.
            var values = new Dictionary<string, string>
            {
                { "objectid", contact.ObjectId },
                { "userprincipalname", contact.UserPrincipalName },
                { "mail", contact.Mail },
                { "displayname", contact.DisplayName },
                { "givenname", contact.GivenName },
                { "sn", contact.Surname },
                { "title", contact.JobTitle },
                { "department", contact.Department },
                { "telephonenumber", contact.TelephoneNumber },
                { "mobile", contact.Mobile },
                { "streetaddress", contact.StreetAddress },
                { "postalcode", contact.PostalCode },
                { "l", contact.City },
                { "st", contact.State },
                { "co", contact.Country }
            };

            // Each value is boxed as object, and null becomes "", so a lookup by attribute name
            // never yields null. UniqueIdentifier is the user principal name, not the objectId.
            var card = new vCard
            {
                Values = values.ToDictionary(v => v.Key, v => (object)(v.Value ?? "")),
                UniqueIdentifier = contact.UserPrincipalName ?? "",
                FormattedName = contact.DisplayName ?? "",
                FirstName = contact.GivenName ?? "",
                LastName = contact.Surname ?? "",
                JobTitle = contact.JobTitle ?? "",
                OrganizationalUnit = contact.Department ?? ""
            };

            // A user with no mail gets no email entry at all, rather than an empty one.
            if (!string.IsNullOrEmpty(contact.Mail))
            {
                card.Emails.Add(new vCard.vEmail(contact.Mail, true));
            }
            if (!string.IsNullOrEmpty(contact.TelephoneNumber))
            {
                // The office number goes in as a work voice phone with the flag true, and the
                // mobile below as an other voice phone with the flag false.
                card.Telephones.Add(new vCard.vTelephone(contact.TelephoneNumber, vCard.vLocations.AT_WORK, vCard.vPhoneTypes.VOICE, true));
            }
            if (!string.IsNullOrEmpty(contact.Mobile))
            {
                card.Telephones.Add(new vCard.vTelephone(contact.Mobile, vCard.vLocations.OTHER, vCard.vPhoneTypes.VOICE, false));
            }
            // Unlike the email and phones, the address is added even when every part of it is
            // empty.
            card.Addresses.Add(new vCard.vAddress
            {
                StreetAddress = contact.StreetAddress ?? "",
                Zip = contact.PostalCode ?? "",
                City = contact.City ?? "",
                State = contact.State ?? "",
                Country = contact.Country ?? ""
            });

            return card;
        }
    }
}
