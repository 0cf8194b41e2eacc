/*
 * Contract for a startable, stoppable worker; both calls report success as bool.
 */
namespace Zaldatec.Catalog.SyncLib
{
    public interface IWorker
    {
        bool start();

        bool stop();
    }
}
