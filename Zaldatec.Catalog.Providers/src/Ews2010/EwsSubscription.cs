/*
 * Mutable state of one calendar subscription: mailbox email, subscription id and watermark, and
 * the sync state that change polling advances.
 */
using Zaldatec.Catalog.Providers.Exchange2010WebServices;

namespace Zaldatec.Catalog.Providers.Ews2010
{
    internal class EwsSubscription : IEwsSubscription
    {
        public string Email { get; set; }

        public string Id { get; set; }

        public string Watermark { get; set; }

        public string SyncState { get; set; }

        public ItemIdType[] IgnoreItemIds { get; set; }
    }
}
