/*
 * Ties a change subscription to the contact it belongs to.
 */
namespace Zaldatec.Catalog.SyncService.SyncWorkers.DataSources
{
    public interface ISubscription<TContactType>
    {
        TContactType Contact { get; }
    }
}
