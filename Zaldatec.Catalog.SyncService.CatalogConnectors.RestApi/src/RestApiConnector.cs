/*
 * Sends contacts, calendars and appointments to the catalog through the REST client. Contacts and
 * calendars take the same path: each item becomes a dictionary row and Upload authenticates once.
 * The CSV formatter then splits the rows into batches, given MaximumBatchSizeInBytes, and each
 * batch is uploaded and awaited with WaitForJob before the next one starts. Appointments skip CSV
 * and go in a single client call per method, and each of those calls authenticates anew. The
 * client is created only on first use, so constructing the connector makes no client.
 */
namespace Zaldatec.Catalog.SyncService.CatalogConnectors.RestApi 
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;
	using Zaldatec.Catalog.HelperClasses.Asyncs;
	using Zaldatec.Catalog.HelperClasses.Csv;

	internal class RestApiConnector : IRestApiConnector
	{
		#region Fields

		private const string CsvDelimiter = ",";
		private const string CsvQuotation = "\"";
		/// <summary>
		/// 600 polls one second apart give a job roughly ten minutes, plus request time, before
		/// WaitForJob gives up.
		/// </summary>
		private const int JobStatusPolls = 600;
		private static readonly TimeSpan JobStatusInterval = TimeSpan.FromSeconds(1);

		private readonly RestApiConnectorSettings settings;
		/// <summary>
		/// Lazy, so the client is built on the first send rather than when the connector is made.
		/// </summary>
		private readonly Lazy<ICatalogApiClient> client;
		private readonly ICsvFormatter csvFormatter;

		#endregion

		#region Constructors

		public RestApiConnector(RestApiConnectorSettings settings, Lazy<ICatalogApiClient> client, ICsvFormatter csvFormatter)
		{
			this.settings = settings;
			this.client = client;
			this.csvFormatter = csvFormatter;
		}

		#endregion

		#region Methods

		public void SendContacts(IEnumerable<ContactData> contacts)
		{
			// Columns come from settings.ContactFields; Upload decides the replace flag for each
			// batch.
			this.Upload(contacts.Select(contact => contact.GetValues()), this.settings.ContactFields, this.client.Value.UploadContacts);
		}

		public IAsyncTask<SendContactsResult> SendContactsAsync(IEnumerable<ContactData> contacts)
		{
			// Runs SendContacts through the task factory and turns any exception into a failed
			// result that carries its message, so callers check Success instead of catching.
			return AsyncTaskFactory.Create(() =>
			{
				try
				{
					this.SendContacts(contacts);
					return new SendContactsResult { Success = true };
				}
				catch (Exception e)
				{
					return new SendContactsResult { Success = false, ErrorMessage = e.Message };
				}
			});
		}

		public void SendCalendars(IEnumerable<CalendarData> calendars)
		{
			// Materialised so that emptiness can be checked and the first row's keys read.
			var rows = calendars.Select(calendar => calendar.GetValues()).ToList();
			// With no calendars no request is made at all, not even authentication.
			if (rows.Count == 0)
			{
				return;
			}

			// Columns are the first row's keys, each paired with false, and every later row is
			// formatted against these same columns. For example, keys Start, End and Subject give
			// three (name, false) fields.
			var fields = rows[0].Keys.Select(key => new Tuple<string, bool>(key, false)).ToArray();
			this.Upload(rows, fields, this.client.Value.UploadCalendars);
		}

		public void AddAppointments(IEnumerable<CalendarData> appointments)
		{
			// Converts every item to an Appointment and sends the whole array in one call with a
			// newly fetched token.
			this.client.Value.AddAppointments(appointments.Select(a => a.ToAppointment()).ToArray(), this.settings.CustomerKey, this.Authenticate());
		}

		public void UpdateAppointments(IEnumerable<CalendarData> appointments)
		{
			this.client.Value.UpdateAppointments(appointments.Select(a => a.ToAppointment()).ToArray(), this.settings.CustomerKey, this.Authenticate());
		}

		public void DeleteAppointments(IEnumerable<CalendarData> appointments)
		{
			this.client.Value.DeleteAppointments(appointments.Select(a => a.ToAppointment()).ToArray(), this.settings.CustomerKey, this.Authenticate());
		}

		/// <summary>
		/// Fetches a new token from the settings on every call; nothing is cached here.
		/// </summary>
		private string Authenticate()
		{
			return this.client.Value.Authenticate(this.settings.CustomerKey, this.settings.Username, this.settings.Password, this.settings.AuthUrl, this.settings.ProfileFileName);
		}

		/// <summary>
		/// Uploads the rows as CSV in batches; the first batch replaces, the others add. Each job must end before the next batch.
		/// </summary>
		private void Upload(IEnumerable<Dictionary<string, object>> rows, Tuple<string, bool>[] fields, Func<string, bool, string, string, string> upload)
		{
			// One token serves every batch and every poll of this upload.
			var accessToken = this.Authenticate();
			// Only the first batch goes with replace true, so a later batch never wipes out an
			// earlier batch of the same upload.
			var replace = true;
			foreach (var batch in this.csvFormatter.FormatInBatches(rows, fields, this.settings.MaximumBatchSizeInBytes, CsvDelimiter, CsvQuotation))
			{
				var jobId = upload(batch, replace, this.settings.CustomerKey, accessToken);
				// Waiting here keeps the jobs in order; a failed or unfinished job throws, and the
				// remaining batches are not sent.
				this.WaitForJob(jobId, accessToken);
				replace = false;
			}
		}

		private void WaitForJob(string jobId, string accessToken)
		{
			// Queued and Running sleep one interval and poll again, up to JobStatusPolls times.
			for (var poll = 0; poll < JobStatusPolls; poll++)
			{
				var status = this.client.Value.GetJobStatus(jobId, this.settings.CustomerKey, accessToken).Status;
				if (status == CatalogJobStatus.Completed)
				{
					return;
				}

				if (status == CatalogJobStatus.Failed)
				{
					// Failed throws at once, without further polls.
					throw new RestApiConnectorException("Catalog job " + jobId + " failed");
				}

				Thread.Sleep(JobStatusInterval);
			}

			// Reached after 600 polls that returned neither Completed nor Failed.
			throw new RestApiConnectorException("Catalog job " + jobId + " did not finish");
		}

		#endregion
	}
}
