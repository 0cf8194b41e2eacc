/*
 * Holds the calendar subscriptions, each tied to one contact, that a sync run leaves behind for
 * the next run to compare against.
 */
using System.Collections.Generic;
using Zaldatec.Catalog.SyncService.SyncWorkers.DataSources;

namespace Zaldatec.Catalog.SyncService.SyncWorkers.Exchange
{
    public class Exchange2010SyncState : ISyncState
    {
        public Exchange2010SyncState(IEnumerable<ISubscription<vCard>> subscriptions)
        {
            Subscriptions = subscriptions;
        }

        public IEnumerable<ISubscription<vCard>> Subscriptions { get; private set; }
    }
}
