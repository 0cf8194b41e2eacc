/*
 * Holds one directory user's identifiers, names, mail and sign-in name, job title and department,
 * phone numbers, postal address and assigned licenses. Every member is a settable property with no
 * logic of its own.
 */
using System.Collections.Generic;

namespace Zaldatec.Catalog.Providers.Model
{
    /// <summary>
    /// A user as Azure AD Graph (api-version 1.6) returns it.
    /// </summary>
    public class AzureAdContact
    {
        public string ObjectId { get; set; }

        public string DisplayName { get; set; }

        public string GivenName { get; set; }

        public string Surname { get; set; }

        public string Mail { get; set; }

        public string UserPrincipalName { get; set; }

        public string JobTitle { get; set; }

        public string Department { get; set; }

        public string TelephoneNumber { get; set; }

        public string Mobile { get; set; }

        public string StreetAddress { get; set; }

        public string PostalCode { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        public string Country { get; set; }

        public List<AssignedLicense> AssignedLicenses { get; set; }
    }
}
