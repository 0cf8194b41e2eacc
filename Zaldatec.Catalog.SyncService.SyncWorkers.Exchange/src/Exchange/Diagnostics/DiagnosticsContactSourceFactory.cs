/*
 * Decorates another contact factory so that every source it creates returns at most ten contacts.
 * The original contact count is logged before the list is cut down, which keeps diagnostic runs
 * small.
 */
using System.Collections.Generic;
using System.Linq;
using static Zaldatec.Catalog.Statics;
using Zaldatec.Catalog.SyncService.SyncWorkers.DataSources;
using Zaldatec.Catalog.SyncService.SyncWorkers.Exchange.DataSources;

namespace Zaldatec.Catalog.SyncService.SyncWorkers.Exchange.Diagnostics
{
	internal class DiagnosticsContactSourceFactory : IContactSourceFactory
	{
		private class DiagnosticsContactSource : IContactSource<vCard>
		{
			private readonly IContactSource<vCard> contactSource;
			private readonly ILogger logger;

			public DiagnosticsContactSource(IContactSource<vCard> contactSource, ILogger logger)
			{
				this.contactSource = contactSource;
				this.logger = logger;
			}

			public IEnumerable<vCard> GetAllContacts()
			{
				var contacts = contactSource.GetAllContacts();
				// Logs the full count first so the log shows how many contacts were dropped. For
				// example, 250 contacts are logged as 250, and 10 are returned.
				logger.LogInfo($@"Original number of contacts: {contacts.Count()}. Picking 10 contacts max", true);
				// Returns at most 10 contacts, or fewer if the source has fewer.
				return contacts.Take(10);
			}
		}

		private readonly IContactSourceFactory contactSourceFactory;
		private readonly ILogger logger;


		public DiagnosticsContactSourceFactory(IContactSourceFactory contactSourceFactory, ILogger logger)
		{
			this.contactSourceFactory = contactSourceFactory;
			this.logger = logger;
		}

		public IContactSource<vCard> Create(ContactSourceSettings settings)
		{
			return new DiagnosticsContactSource(contactSourceFactory.Create(settings), logger);
		}
	}
}
