/*
 * Collect turns a contact and a subscription into a container of calendar changes.
 */
using Zaldatec.Catalog.Providers.Ews2010;

namespace Zaldatec.Catalog.Providers.Exchange2010ChangesCollector
{
    public interface IExchange2010CalendarChangesCollector
    {
        IExchange2010CalendarChangesContainer Collect(vCard contact, IEwsSubscription subscription);
    }
}
