/*
 * Convert maps one EWS calendar item to the caller's type T.
 */
using Zaldatec.Catalog.Providers.Exchange2010WebServices;

namespace Zaldatec.Catalog.Providers
{
    public interface IExchange2010CalendarItemConverter<T>
    {
        T Convert(CalendarItemType calendarItem);
    }
}
