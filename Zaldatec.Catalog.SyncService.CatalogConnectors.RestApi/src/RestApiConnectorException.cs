/*
 * Thrown by RestApiConnector when a catalog job fails or does not finish in time.
 */
namespace Zaldatec.Catalog.SyncService.CatalogConnectors.RestApi 
{
	using System;

	public class RestApiConnectorException : Exception
	{
		#region Constructors

		public RestApiConnectorException(string message)
			: base(message)
		{
		}

		#endregion
	}
}
