/*
 * Produces the vCards to sync. It takes every catalog item from the provider and passes the items
 * through each configured filter in turn, so each filter sees the previous filter's output.
 */
using System.Collections.Generic;

namespace Zaldatec.Catalog.SyncService.SyncWorkers.DataSources
{
    public class VCardContactSource : IContactSource<vCard>
    {
        private IEnumerable<ICollectionFilter<vCard>> filters;
        private ICatalogProvider provider;

        public VCardContactSource(ICatalogProvider provider, IEnumerable<ICollectionFilter<vCard>> filters)
        {
            this.provider = provider;
            this.filters = filters;
        }

        public IEnumerable<vCard> GetAllContacts()
        {
            IEnumerable<vCard> items = provider.GetAllCatalogItems();

            foreach (var filter in filters)
            {
                // With an empty filter list, the provider's items are returned as they are.
                // Filters whose Apply defers, like the exclude filter, only run when the caller
                // enumerates the result.
                items = filter.Apply(items);
            }

            return items;
        }
    }
}
