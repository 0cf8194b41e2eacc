/*
 * Builds an Exchange 2010 sync worker in two stages. The public factory loads settings and creates
 * one Exchange provider. It wraps that provider in contact and calendar source factories, adds a
 * REST API catalog connector factory, and passes VerboseLogging to each as the debug flag. The
 * internal factory reloads settings, builds the sources and connector from setting values, and
 * constructs the worker with its default dispatcher. Because the internal factory takes its parts
 * as interfaces, another connector factory, such as the diagnostics connector, can be supplied
 * there instead.
 */
using Zaldatec.Catalog.HelperClasses.Asyncs;
using Zaldatec.Catalog.Providers.Exchange2010WebServices;
using Zaldatec.Catalog.Settings;
using static Zaldatec.Catalog.Statics;
using Zaldatec.Catalog.SyncService.SyncWorkers.CatalogConnectors;
using Zaldatec.Catalog.SyncService.SyncWorkers.DataSources;
using Zaldatec.Catalog.SyncService.SyncWorkers.Exchange.DataSources;

namespace Zaldatec.Catalog.SyncService.SyncWorkers.Exchange
{
    public class Exchange2010SyncWorkerFactory : ISyncWorkerFactory
    {
        private readonly ILogger logger;
        private readonly SyncSettings settings;

        public Exchange2010SyncWorkerFactory(SyncSettings settings, ILogger logger)
        {
            this.settings = settings;
            this.logger = logger;
        }

        public ISyncWorker Create()
        {
            // Loads settings before VerboseLogging is read, so the debug flag reflects the stored
            // settings.
            settings.Load();
            var debug = settings.VerboseLogging;

            // One provider instance is shared by the contact and calendar source factories.
            var provider = new ExchangeProviderFactory(settings, logger, debug).Create();
            var factory = new InternalExchange2010SyncWorkerFactory(
                new VCardContactSourceFactory(provider, logger, debug),
                new Exchange2010CalendarSourceFactory(provider, logger, debug),
                new CatalogConnectors.RestApiCatalogConnectorFactory(settings, logger, debug),
                settings, logger);

            return factory.Create();
        }
    }

    /// <summary>
    /// Assembles a worker from whatever source and connector factories it is given; each Create
    /// call builds new sources, a new connector and a new worker.
    /// </summary>
    internal class InternalExchange2010SyncWorkerFactory : ISyncWorkerFactory
    {
        private readonly ICalendarSourceFactory calendarSourceFactory;
        private readonly ICatalogConnectorFactory catalogConnectorFactory;
        private readonly IContactSourceFactory contactSourceFactory;
        private readonly ILogger logger;
        private readonly SyncSettings settings;

        public InternalExchange2010SyncWorkerFactory(IContactSourceFactory contactSourceFactory,
            ICalendarSourceFactory calendarSourceFactory, ICatalogConnectorFactory catalogConnectorFactory,
            SyncSettings settings, ILogger logger)
        {
            this.contactSourceFactory = contactSourceFactory;
            this.calendarSourceFactory = calendarSourceFactory;
            this.catalogConnectorFactory = catalogConnectorFactory;
            this.settings = settings;
            this.logger = logger;
        }

        public ISyncWorker Create()
        {
            // Loads again so the values read below are current even when this factory is used on
            // its own, without the public one.
            settings.Load();
            // The excluded-names list from settings is passed as the contact filter.
            var contactSource = contactSourceFactory.Create(new ContactSourceSettings
            {
                ExcludedNames = settings.GetExcludedNames()
            });

            // Copies the item filters, the summary, description and location replacement switches
            // and texts, and WeeksAhead into the calendar source.
            var calendarSource = calendarSourceFactory.Create(new CalendarSourceSettings
            {
                ExcludeFreeItems = settings._excludeFreeItems,
                ExcludeTentativeItems = settings._excludeTentativeItems,
                SummaryReplaceEnabled = settings._summaryReplaceEnabled,
                DescriptionReplaceEnabled = settings._descriptionReplaceEnabled,
                LocationReplaceEnabled = settings._locationReplaceEnabled,
                SummaryReplaceText = settings._summaryReplaceText,
                DescriptionReplaceText = settings._descriptionReplaceText,
                LocationReplaceText = settings._locationReplaceText,
                WeeksAhead = settings._weeksAhead
            });

            var catalogConnector = catalogConnectorFactory.Create();

            // Uses the constructor that creates a MultiThreadingDispatcher, so the returned worker
            // always has its own dispatcher.
            return new Exchange2010SyncWorker(contactSource, calendarSource, catalogConnector, logger, settings);
        }
    }
}
