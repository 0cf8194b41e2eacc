/*
 * Describes one contact's calendar changes as created, changed and deleted groups, with a flag per
 * group and a Count. Items are obtained only by passing a converter to the wanted target type.
 */
using System.Collections.Generic;

namespace Zaldatec.Catalog.SyncService.SyncWorkers.DataSources
{
    public interface ICalendarChangesDataContainer<TCalendarItemType>
    {
        bool HasCreatedItems { get; }

        bool HasChangedItems { get; }

        bool HasDeletedItems { get; }

        int Count { get; }

        IEnumerable<T> GetCreatedItems<T>(ICalendarItemConverter<TCalendarItemType, T> converter);

        IEnumerable<T> GetChangedItems<T>(ICalendarItemConverter<TCalendarItemType, T> converter);

        IEnumerable<T> GetDeletedItems<T>(ICalendarItemConverter<TCalendarItemType, T> converter);
    }
}
