/*
 * Supplies sync workers; each call returns one ISyncWorker.
 */
namespace Zaldatec.Catalog.SyncService.SyncWorkers
{
    public interface ISyncWorkerFactory
    {
        ISyncWorker Create();
    }
}
