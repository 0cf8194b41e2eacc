using System.Linq;
using Zaldatec.Catalog.Settings;
using Zaldatec.Catalog.SyncService.SyncWorkers.Extensions;

namespace Zaldatec.Catalog.Providers
{
    /// <summary>
    /// Azure AD provider: contacts from Azure AD through the Graph API, calendars through EWS as the Exchange 2010 provider reads them.
    /// </summary>
    public class AzureAd : Exchange2010
    {
        public AzureAd(ExchangeSyncSettings settings, IAuditing audit)
            : base(settings, audit)
        {
        }

        public AzureAd(ExchangeSyncSettings settings, IAuditing audit, Statics.ILogger logger)
            : base(settings, audit, logger)
        {
        }

        /// <summary>
        /// Get all users of the Azure AD tenant (CompanyDomain), keyed like the Active Directory provider's contacts.
        /// </summary>
        /// <returns>collection of vCards</returns>
        public override vCards GetAllCatalogItems()
        {
            vCards result = new vCards();
            // .Result blocks until the Graph call finishes, and a failure there surfaces as an
            // AggregateException, not the inner exception. Contacts are mapped one-to-one, so an
            // empty tenant gives an empty collection.
            result.AddRange(new GraphService(exchangeSettings).GetAllContactsAsync().Result.Select(contact => contact.ToVCard()));
            return result;
        }
    }
}
