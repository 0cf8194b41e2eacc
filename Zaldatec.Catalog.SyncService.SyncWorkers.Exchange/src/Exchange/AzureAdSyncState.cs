using System.Collections.Generic;
using Zaldatec.Catalog.SyncService.SyncWorkers;
using Zaldatec.Catalog.SyncService.SyncWorkers.DataSources;

namespace Zaldatec.Catalog.SyncService.SyncWorkers.Exchange
{
    /// <summary>
    /// AzureAd sync state (subscriptions container) implementation
    /// </summary>
    public class AzureAdSyncState :  ISyncState
    {
        /// <summary>
        /// Sets subscriptions
        /// </summary>
        /// <param name="subscriptions"></param>
        public AzureAdSyncState(IEnumerable<ISubscription<vCard>> subscriptions)
        {
            // Stores the sequence as given, not a copy, so later changes to the underlying
            // collection show through to Subscriptions.
            Subscriptions = subscriptions;
        }

        /// <summary>
        /// Gets subscriptions
        /// </summary>
        public IEnumerable<ISubscription<vCard>> Subscriptions { get; private set; }
    }
}
