/*
 * Catalog connector fixed to ContactData contacts and CalendarData calendars.
 */
namespace Zaldatec.Catalog.SyncService.CatalogConnectors.RestApi 
{
	public interface IRestApiConnector : ICatalogConnector<ContactData, CalendarData>
	{
	}
}
