/*
 * Plain values a connector reads: the API and auth endpoints, customer key and credentials, a
 * profile file name, the upload batch size limit, and the contact columns as name-and-flag pairs.
 */
namespace Zaldatec.Catalog.SyncService.CatalogConnectors.RestApi 
{
	using System;

	public class RestApiConnectorSettings
	{
		#region Properties

		public string ApiUrl { get; set; }

		public string CustomerKey { get; set; }

		public string Username { get; set; }

		public string Password { get; set; }

		public string AuthUrl { get; set; }

		public string ProfileFileName { get; set; }

		public int MaximumBatchSizeInBytes { get; set; }

		public Tuple<string, bool>[] ContactFields { get; set; }

		#endregion
	}
}
