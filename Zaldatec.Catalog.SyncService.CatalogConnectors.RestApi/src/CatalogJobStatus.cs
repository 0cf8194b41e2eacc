/*
 * Job states read by RestApiConnector.WaitForJob, which stops on Completed or Failed.
 */
namespace Zaldatec.Catalog.SyncService.CatalogConnectors.RestApi 
{
	internal enum CatalogJobStatus
	{
		Queued,
		Running,
		Completed,
		Failed
	}
}
