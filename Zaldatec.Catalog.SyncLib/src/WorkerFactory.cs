/*
 * Builds the IWorker for one profile and hosts the static entry point for diagnostics. Create asks
 * SyncWorkerFactorySource first. Exchange-family profiles get a Quartz-scheduled WorkerExQuartz
 * around that sync worker factory. All others get a Worker built from the calendar service
 * factory, provider factory and logger.
 */
using System;
using System.IO;
using Zaldatec.Catalog.Config;
using Zaldatec.Catalog.Providers;
using Zaldatec.Catalog.Providers.Exchange2010ChangesCollector;
using Zaldatec.Catalog.Settings;
using Zaldatec.Catalog.SyncService.CatalogConnectors;
using Zaldatec.Catalog.SyncService.CatalogConnectors.RestApi;
using Zaldatec.Catalog.SyncService.SyncWorkers;
using JalriZo.iCalendar;

namespace Zaldatec.Catalog.SyncLib
{
    public class WorkerFactory
    {
        private ICalendarServiceFactory _calendarServiceFactory;
        private IProviderFactory _providerFactory;
        private Statics.ILogger _logger;
        private readonly SyncWorkerFactorySource _syncWorkerFactorySource = new SyncWorkerFactorySource();
        public WorkerFactory(ICalendarServiceFactory calendarServiceFactory, IProviderFactory providerFactory, Statics.ILogger logger)
        {
            _calendarServiceFactory = calendarServiceFactory;
            _providerFactory = providerFactory;
            _logger = logger;
        }

        /// <summary>
        /// The parameterless form wires the REST calendar service, the standard provider factory
        /// and the shared Statics logger.
        /// </summary>
        public WorkerFactory() : this( new CalendarServiceFactory( new RestApiConnectorFactory() ), new ProviderFactory(), Statics.GetLogger() ) { }

        public IWorker Create(SyncSettings settings)
        {
            var syncWorkerFactory = _syncWorkerFactorySource.Create(settings, _logger);

            if (syncWorkerFactory != null)
            {
                return new Workers.WorkerExQuartz(settings, syncWorkerFactory, _logger);
            }
            return new Worker( settings, _calendarServiceFactory, _providerFactory, _logger );

        }

        /// <summary>
        /// Any exception from the diagnostic run is written to the audit sink with its full text
        /// instead of being thrown to the caller; a fresh ProviderFactory is used on each call.
        /// </summary>
        public static void Diagnostics(bool performActualSync, SyncSettings settings, IAuditing audit)
        {
            ProviderFactory providerFactory = new ProviderFactory();
            try
            {
                WorkerDiagnostics wd = new WorkerDiagnostics(settings, providerFactory, audit);
                wd.Run(performActualSync);
            }
            catch (Exception e)
            {
                audit.WriteLine("Error occured during testing.\n" + e.ToString());
            }
        }

    }


}
