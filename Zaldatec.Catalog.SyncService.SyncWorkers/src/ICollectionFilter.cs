/*
 * Maps a sequence to a filtered sequence of the same item type.
 */
using System.Collections.Generic;

namespace Zaldatec.Catalog.SyncService.SyncWorkers
{
    public interface ICollectionFilter<T>
    {
        IEnumerable<T> Apply(IEnumerable<T> items);
    }
}
