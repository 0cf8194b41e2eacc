/*
 * Drops every vCard whose UniqueIdentifier equals one of the configured excluded names, ignoring
 * case.
 */
using System.Collections.Generic;
using System.Linq;

namespace Zaldatec.Catalog.SyncService.SyncWorkers.DataSources
{
    public class ExcludeByUniqueIdentifierVCardCollectionFilter : ICollectionFilter<vCard>
    {
        private readonly IEnumerable<string> excludedNames;

        public ExcludeByUniqueIdentifierVCardCollectionFilter(IEnumerable<string> excludedNames)
        {
            this.excludedNames = excludedNames;
        }

        public IEnumerable<vCard> Apply(IEnumerable<vCard> items)
        {
            // Both sides are lowercased. For example, an exclusion of "Room1" removes a card whose
            // identifier is "ROOM1". The Where is deferred, so cards are only tested when the
            // caller enumerates the result.
            var ens = new List<string>(excludedNames.Select(en => en.ToLower()));
            return items.Where(x => !ens.Contains(x.UniqueIdentifier.ToLower()));
        }
    }
}
