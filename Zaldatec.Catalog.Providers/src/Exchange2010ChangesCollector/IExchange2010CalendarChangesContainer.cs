using System.Collections.Generic;

namespace Zaldatec.Catalog.Providers.Exchange2010ChangesCollector
{
    /// <summary>
    /// The calendar changes of one contact since its subscription was last read.
    /// </summary>
    public interface IExchange2010CalendarChangesContainer
    {
        /// <summary>
        /// The contact whose calendar these changes belong to.
        /// </summary>
        vCard VC { get; }

        /// <summary>
        /// The converter runs lazily, per item, when the result is enumerated.
        /// </summary>
        IEnumerable<T> GetCreatedItems<T>(IExchange2010CalendarItemConverter<T> converter);

        IEnumerable<T> GetChangedItems<T>(IExchange2010CalendarItemConverter<T> converter);

        IEnumerable<T> GetDeletedItems<T>(IExchange2010CalendarItemConverter<T> converter);
    }
}
