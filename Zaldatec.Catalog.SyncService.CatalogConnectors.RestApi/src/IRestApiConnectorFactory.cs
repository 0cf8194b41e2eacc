/*
 * Builds a REST connector from its settings; RestApiConnectorFactory implements it.
 */
namespace Zaldatec.Catalog.SyncService.CatalogConnectors.RestApi 
{
	public interface IRestApiConnectorFactory
	{
		IRestApiConnector Create(RestApiConnectorSettings settings);
	}
}
