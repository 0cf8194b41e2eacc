/*
 * Runs a full sync or a calendar-only sync from a given state and returns a state; a running sync
 * can be aborted.
 */
namespace Zaldatec.Catalog.SyncService.SyncWorkers
{
    public interface ISyncWorker
    {
        ISyncState FullSync(ISyncState state);

        ISyncState CalendarSync(ISyncState state);

        void AbortSync();
    }
}
