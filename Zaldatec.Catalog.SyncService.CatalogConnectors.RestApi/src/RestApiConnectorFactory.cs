/*
 * Wires each new connector to its own CsvFormatter and to a CatalogApiClient for settings.ApiUrl,
 * which is created only on first use.
 */
namespace Zaldatec.Catalog.SyncService.CatalogConnectors.RestApi 
{
	using System;
	using Zaldatec.Catalog.HelperClasses.Csv;

	public class RestApiConnectorFactory : IRestApiConnectorFactory
	{
		#region Methods

		public IRestApiConnector Create(RestApiConnectorSettings settings)
		{
			return new RestApiConnector(settings, new Lazy<ICatalogApiClient>(() => new CatalogApiClient(settings.ApiUrl)), new CsvFormatter());
		}

		#endregion
	}
}
