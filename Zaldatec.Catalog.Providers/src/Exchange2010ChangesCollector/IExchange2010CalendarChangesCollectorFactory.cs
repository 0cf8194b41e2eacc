/*
 * Supplies calendar changes collectors through Create instead of constructing them directly.
 */
namespace Zaldatec.Catalog.Providers.Exchange2010ChangesCollector
{
    public interface IExchange2010CalendarChangesCollectorFactory
    {
        IExchange2010CalendarChangesCollector Create();
    }
}
