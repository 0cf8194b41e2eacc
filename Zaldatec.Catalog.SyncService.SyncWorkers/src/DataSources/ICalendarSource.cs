/*
 * Loads the whole calendar of one contact as a data container.
 */
namespace Zaldatec.Catalog.SyncService.SyncWorkers.DataSources
{
    public interface ICalendarSource<TContactType, TCalendarItemType>
    {
        ICalendarDataContainer<TCalendarItemType> GetCalendar(TContactType contact);
    }
}
