/*
 * Processes one item of the given type, returning nothing.
 */
namespace Zaldatec.Catalog.SyncService.SyncWorkers
{
    public interface IHandler<T>
    {
        void Handle(T item);
    }
}
