/*
 * Holds a contact's calendar items with a count, handing them out only through a caller-supplied
 * converter.
 */
using System.Collections.Generic;

namespace Zaldatec.Catalog.SyncService.SyncWorkers.DataSources
{
    public interface ICalendarDataContainer<TCalendarItemType>
    {
        int Count { get; }

        IEnumerable<TResult> GetItems<TResult>(ICalendarItemConverter<TCalendarItemType, TResult> converter);
    }
}
