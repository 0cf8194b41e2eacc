/*
 * Assembles a diagnostic sync worker with verbose logging enabled throughout. It loads the
 * settings, creates the Exchange provider, and builds capped contact and calendar factories. A
 * flag chooses between the real REST catalog connector and a diagnostics connector, and everything
 * is handed to the internal worker factory.
 */
using Zaldatec.Catalog.HelperClasses;
using Zaldatec.Catalog.Providers;
using Zaldatec.Catalog.Settings;
using static Zaldatec.Catalog.Statics;
using Zaldatec.Catalog.SyncService.SyncWorkers.CatalogConnectors;
using Zaldatec.Catalog.SyncService.SyncWorkers.Exchange.DataSources;

namespace Zaldatec.Catalog.SyncService.SyncWorkers.Exchange.Diagnostics
{
	public class DiagnosticsExchange2010SyncWorkerFactory : ISyncWorkerFactory
	{
		private readonly SyncSettings settings;
		private readonly ILogger logger;
		private readonly bool performActualSync;

		public DiagnosticsExchange2010SyncWorkerFactory(SyncSettings settings, ILogger logger, bool performActualSync)
		{
			this.settings = settings;
			this.logger = logger;
			this.performActualSync = performActualSync;
		}

		public ISyncWorker Create()
		{
			// Settings are loaded first because the provider and connector factories below read
			// them.
			settings.Load();

			Exchange2010 provider = new ExchangeProviderFactory(settings, logger, true).Create();

			var contactSourceFactory = new DiagnosticsContactSourceFactory(new VCardContactSourceFactory(provider, logger, true), logger);

			var calendarSourceFactory = new Exchange2010CalendarSourceFactory(provider, logger, true);

			// When performActualSync is true, the sync writes through the REST catalog connector;
			// otherwise the diagnostics connector is used. The cast gives both branches of the
			// conditional a common type.
			ICatalogConnectorFactory catalogConnectorFactory = performActualSync
				? (ICatalogConnectorFactory)new RestApiCatalogConnectorFactory(settings, logger, true)
				: new DiagnosticsCatalogConnector(logger);

			var factory = new InternalExchange2010SyncWorkerFactory(contactSourceFactory, calendarSourceFactory, catalogConnectorFactory, settings, logger);
			return factory.Create();
		}
	}
}
