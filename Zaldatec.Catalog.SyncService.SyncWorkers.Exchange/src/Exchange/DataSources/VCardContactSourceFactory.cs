/*
 * Builds a vCard contact source from settings. It adds an exclusion filter only when names are
 * listed, optionally logs the filter type names, and in verbose mode wraps the result in an
 * informative source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zaldatec.Catalog.HelperClasses;
using static Zaldatec.Catalog.Statics;
using Zaldatec.Catalog.SyncService.SyncWorkers.DataSources;

namespace Zaldatec.Catalog.SyncService.SyncWorkers.Exchange.DataSources
{
	internal class VCardContactSourceFactory : IContactSourceFactory
	{
		private readonly ICatalogProvider provider;
		private readonly ILogger logger;
		private readonly bool verboseInfo;

		public VCardContactSourceFactory(ICatalogProvider provider, ILogger logger, bool verboseInfo)
		{
			// The logger may be null only when verbose logging is off.
			if (verboseInfo && logger == null)
			{
				throw new ArgumentNullException(nameof(logger));
			}
			this.provider = provider;
			this.logger = logger;
			this.verboseInfo = verboseInfo;
		}

		public IContactSource<vCard> Create(ContactSourceSettings settings)
		{
			List<ICollectionFilter<vCard>> filters = new List<ICollectionFilter<vCard>>();

			// ExcludedNames must be non-null because Count is read directly. An empty collection
			// adds no filter, so all contacts pass.
			if (settings.ExcludedNames.Count > 0)
			{
				filters.Add(
					new ExcludeByUniqueIdentifierVCardCollectionFilter(settings.ExcludedNames));
			}

			IContactSource<vCard> contactSource;
			if (verboseInfo)
			{
				StringBuilder logMessage =
					new StringBuilder("Creating VCardContactSource with the following filters: ");
				string filtersString =
					filters.Select(x => x.GetType().Name).GetCsvString();
				if (string.IsNullOrEmpty(filtersString))
				{
					filtersString = "<no filters>";
				}
				// Example: with no excluded names, the message ends with "<no filters>".
				logMessage.Append(filtersString);

				logger.LogInfo(logMessage.ToString(), true);
			}
			contactSource = new VCardContactSource(provider, filters);

			//Informative contact source should be outermost source!
			if (verboseInfo)
			{
				// The wrapper identifies each contact by its UniqueIdentifier.
				contactSource = new InformativeContactSource<vCard>(contactSource, logger, c => c.UniqueIdentifier);
			}
			return contactSource;
		}
	}
}
