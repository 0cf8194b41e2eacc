/*
 * Passes a vCard's Values unchanged into a REST API ContactData, without filtering or renaming any
 * fields.
 */
using Zaldatec.Catalog.SyncService.CatalogConnectors.RestApi;

namespace Zaldatec.Catalog.SyncService.SyncWorkers.CatalogConnectors
{
    internal class VCardToRestApiContactConverter : CatalogConnectors.IContactConverter<vCard, ContactData>
    {
        public ContactData Convert(vCard contact)
        {
            return new ContactData(contact.Values);
        }
    }
}
