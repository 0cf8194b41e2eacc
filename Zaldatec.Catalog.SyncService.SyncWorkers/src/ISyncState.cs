namespace Zaldatec.Catalog.SyncService.SyncWorkers
{
    /// <summary>
    /// Marks what a sync worker hands back from one sync to start the next one from.
    /// </summary>
    public interface ISyncState
    {
    }
}
