/*
 * Owns one IWorker per sync profile for the life of the service. Start reads the profile names
 * through the profiles manager, which also hands back the cached profile XML. A change event on
 * that XML triggers a full Stop-then-Start. Start then loads settings for each profile, creates
 * every worker through WorkerFactory and only afterwards starts them all. Stop detaches the
 * handlers, stops the workers and empties the dictionary, so a later Start rebuilds everything
 * from the current profiles.
 */
using System;
using System.Collections.Generic;

using Statics = Zaldatec.Catalog.Statics;
using Zaldatec.Catalog.Config;
using Zaldatec.Catalog.Logging;
using Zaldatec.Catalog.Settings;
using Zaldatec.Catalog.Providers;
using System.Diagnostics;
using Zaldatec.Catalog.SyncService.CatalogConnectors.RestApi;

namespace Zaldatec.Catalog.SyncLib
{
    public class WorkerManager
    {
        private IProfilesManager _profilesManager;
        private Zaldatec.Catalog.Statics.ILogger _logger;
        private WorkerFactory _workerFactory;
        private Xml _profileXml;
        /// <summary>
        /// Keyed by the SyncSettings instance loaded for each profile; emptied by Stop.
        /// </summary>
        private Dictionary<SyncSettings, IWorker> _workers = new Dictionary<SyncSettings, IWorker>();

        public WorkerManager(
            IProfilesManager profilesManager, 
            ICalendarServiceFactory calendarServiceFactory,
            IProviderFactory providerFactory, 
            Zaldatec.Catalog.Statics.ILogger logger, 
            int refreshSettingsTimeoutInMinutes )
        {
            _logger = logger;
            _profilesManager = profilesManager;
            _workerFactory = new WorkerFactory( calendarServiceFactory, providerFactory, logger);
        }

        public WorkerManager() : this( new ProfilesManager( Statics.ProfilesConfigLocation, Statics.ConfigXmlLocation ), new CalendarServiceFactory( new RestApiConnectorFactory() ), new ProviderFactory(), Statics.GetLogger(), 5 )
        { }

        public void Start()
        {
            try
            {
                // Start adds this handler and Stop removes it, so paired calls keep a single
                // subscription while running.
                AppDomain.CurrentDomain.UnhandledException += MyHandler;

                // _profileXml is filled through the ref argument and must be set before the event
                // subscription on the next line.
                IEnumerable<string> profileNames = _profilesManager.GetProfileNamesWithCache(ref _profileXml);

                _profileXml.ProfileFileChanged += ProfileXml_ProfileFileChanged;

                foreach (string profileName in profileNames)
                {
                    Profile s = _profilesManager.GetProfile(profileName);
                    s.UseCache = true;
                    var settings = new SyncSettings(s);
                    settings.Load();

                    IWorker worker = _workerFactory.Create(settings);

                    _workers.Add(settings, worker);
                }

                // Workers start only after all have been created; an exception in the creation
                // loop is logged and skips this loop, leaving the workers created so far
                // unstarted.
                foreach (KeyValuePair<SyncSettings, IWorker> pair in _workers)
                {
                    pair.Value.start();
                }
            }
            catch (Exception e)
            {
                _logger.LogError("Exception occured while starting service: " + e.ToString());
            }
        }

        void ProfileXml_ProfileFileChanged(object sender, EventArgs e)
        {
            _logger.Log("Restarting due to profiles number change", EventLogEntryType.Information);
            // Stop runs first so its unsubscription and Clear keep Start from adding a second
            // handler or duplicate workers.
            Stop();
            Start();
        }
        
        public void Stop()
        {
            try
            {
                AppDomain.CurrentDomain.UnhandledException -= MyHandler;
                _profileXml.ProfileFileChanged -= ProfileXml_ProfileFileChanged;

                foreach (KeyValuePair<SyncSettings, IWorker> pair in _workers)
                {
                    // Results of stop() are not checked before Clear.
                    pair.Value.stop();

                }
                _workers.Clear();
            }
            catch (Exception e)
            {
                _logger.LogError("Exception occured while stopping service: " + e.ToString());
            }
        }

        /// <summary>
        /// Marked obsolete with error set, so any call to it fails to compile; it restarts when the
        /// profile count differs from the worker count and otherwise reloads each worker's settings
        /// in place.
        /// </summary>
        [Obsolete("Refresh is handled by FileSystemWatcher",error:true)]
            private void RefreshSettings(object state)
        {
            List<string> profileNames = new List<string>(_profilesManager.GetProfileNames());
            if (profileNames.Count != _workers.Count)
            {
                _logger.Log("Restarting due to profiles number change", EventLogEntryType.Information);
            Stop();
            Start();
        }
            else
            {
                foreach (KeyValuePair<SyncSettings, IWorker> pair in _workers)
                {
                    SyncSettings syncSettings = pair.Key;
                    syncSettings.Load();
                }
            }
        }

        /// <summary>
        /// Only logs the exception; subscribing to this event does not keep the runtime from
        /// terminating the process.
        /// </summary>
        void MyHandler(object sender, UnhandledExceptionEventArgs args)
        {
            Exception e = (Exception)args.ExceptionObject;
            _logger.LogError(string.Format("Caught unhandled exception, thread state is unstable. Service should probably be restarted: {0}", e.ToString()));
        }
    }
}
