/*
 * Adds change tracking to a calendar source. A subscription is created per contact, passed back in
 * to fetch that contact's changes, and cancelled when it is no longer needed.
 */
namespace Zaldatec.Catalog.SyncService.SyncWorkers.DataSources
{
    public interface ICalendarChangesSource<TContactType, TCalendarItemType> : ICalendarSource<TContactType, TCalendarItemType>
    {
        ICalendarChangesDataContainer<TCalendarItemType> GetCalendarChanges(ISubscription<TContactType> subscription);

        ISubscription<TContactType> CreateSubscription(TContactType contact);
        
        void CancelSubscription(ISubscription<TContactType> subscription);
    }
}
