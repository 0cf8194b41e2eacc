/*
 * Builds an Exchange2010 calendar changes source from per-source settings. The exclude flags
 * choose the filters. Handlers always start with the private-item handler, followed by the
 * summary, description and location replacements in that order when each is enabled. In verbose
 * mode the factory logs the chosen filter and handler type names and wraps the result in an
 * informative source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zaldatec.Catalog.HelperClasses;
using Zaldatec.Catalog.Providers;
using Zaldatec.Catalog.Providers.Exchange2010WebServices;
using static Zaldatec.Catalog.Statics;
using Zaldatec.Catalog.SyncService;
using Zaldatec.Catalog.SyncService.SyncWorkers;
using Zaldatec.Catalog.SyncService.SyncWorkers.DataSources;
using Zaldatec.Catalog.SyncService.SyncWorkers.Exchange.DataSources.Handlers;
using Zaldatec.Catalog.SyncService.SyncWorkers.Exchange.DataSources.Handlers.Filters;

namespace Zaldatec.Catalog.SyncService.SyncWorkers.Exchange.DataSources
{
	internal class Exchange2010CalendarSourceFactory : ICalendarSourceFactory
	{
		private readonly Exchange2010 provider;
		private readonly ILogger logger;
		private readonly bool verboseInfo;

		public Exchange2010CalendarSourceFactory(Exchange2010 provider, ILogger logger, bool verboseInfo)
		{
			// A null logger is allowed only when verboseInfo is false. In verbose mode the
			// constructor fails here instead of failing later at LogInfo.
			if (verboseInfo && logger == null)
			{
				throw new ArgumentNullException(nameof(logger));
			}

			this.provider = provider;
			this.logger = logger;
			this.verboseInfo = verboseInfo;
		}


		public ICalendarChangesSource<vCard, CalendarItemType> Create(CalendarSourceSettings settings)
		{
			List<ICollectionFilter<CalendarItemType>> filters = new List<ICollectionFilter<CalendarItemType>>();

			if (settings.ExcludeFreeItems)
			{
				filters.Add(new ExcludeFreeCalendarItemCollectionFilter());
			}
			if (settings.ExcludeTentativeItems)
			{
				filters.Add(new ExcludeTentativeCalendarItemCollectionFilter());
			}

			List<IHandler<CalendarItemType>> handlers = new List<IHandler<CalendarItemType>>();

			// Added unconditionally, so it always stays first in the handler list, ahead of any
			// replacement handler.
			handlers.Add(new PrivateCalendarItemHandler());

			if (settings.SummaryReplaceEnabled)
			{
				handlers.Add(new SummaryReplaceCalendarItemHandler(settings.SummaryReplaceText));
			}
			if (settings.DescriptionReplaceEnabled)
			{
				handlers.Add(new DescriptionReplaceCalendarItemHandler(settings.DescriptionReplaceText));
			}
			if (settings.LocationReplaceEnabled)
			{
				handlers.Add(new LocationReplaceCalendarItemHandler(settings.LocationReplaceText));
			}

			ICalendarChangesSource<vCard, CalendarItemType> calendarSource;

			if (verboseInfo)
			{
				StringBuilder logMessage =
					new StringBuilder("Creating Exchange2010CalendarSource with the following filters and handlers: ");
				// Type names are joined with GetCsvString; an empty result becomes a placeholder.
				// For example, with both exclude flags off, the log shows "<no filters>".
				string filtersString =
					filters.Select(x => x.GetType().Name).GetCsvString();
				if (string.IsNullOrEmpty(filtersString))
				{
					filtersString = "<no filters>";
				}
				string handlersString =
					handlers.Select(x => x.GetType().Name).GetCsvString();
				if (string.IsNullOrEmpty(handlersString))
				{
					handlersString = "<no handlers>";
				}
				// Example result: "...filters and handlers: <no filters>;
				// PrivateCalendarItemHandler" when no filter or replacement is enabled.
				logMessage.AppendFormat("{0}; {1}", filtersString, handlersString);
				logger.LogInfo(logMessage.ToString(), true);
			}
			// settings.WeeksAhead is passed through as the number of weeks the source reads ahead.
			calendarSource = new Exchange2010CalendarChangesSource(provider, settings.WeeksAhead, filters, handlers);
			
			//Informative calendar source should be outermost source!
			if (verboseInfo)
			{
				// Contacts are identified to the informative wrapper by their UniqueIdentifier.
				calendarSource =
					new InformativeCalendarChangesSource<vCard, CalendarItemType>(calendarSource, logger,
						c => c.UniqueIdentifier);
			}

			return calendarSource;
		}
	}
}
