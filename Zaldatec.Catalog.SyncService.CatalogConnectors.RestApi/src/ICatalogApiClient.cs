/*
 * Catalog REST calls used by RestApiConnector. Authenticate returns the access token that every
 * other call takes along with the customer key. The two upload calls return a job id, which
 * GetJobStatus then polls, and their replace flag tells whether the upload replaces or adds.
 */
namespace Zaldatec.Catalog.SyncService.CatalogConnectors.RestApi 
{
	internal interface ICatalogApiClient
	{
		string Authenticate(string customerKey, string username, string password, string authUrl, string profileFileName);

		JobStatusResponseData GetJobStatus(string jobId, string customerKey, string accessToken);

		string UploadContacts(string data, bool replace, string customerKey, string accessToken);

		string UploadCalendars(string data, bool replace, string customerKey, string accessToken);

		void AddAppointments(Appointment[] appointments, string customerKey, string accessToken);

		void UpdateAppointments(Appointment[] appointments, string customerKey, string accessToken);

		void DeleteAppointments(Appointment[] appointments, string customerKey, string accessToken);
	}
}
