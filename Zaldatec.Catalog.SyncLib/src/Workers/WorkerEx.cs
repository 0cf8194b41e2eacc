/*
 * Timer-driven worker that runs calendar syncs and a daily full sync with two System.Threading
 * timers. A main timer runs a calendar sync at once and then every _timerInterval, re-arming
 * itself after each run. A schedule timer checks every 15 seconds whether the configured contact
 * sync minute has arrived and, if so, runs a full sync. The two volatile active-worker fields act
 * as busy flags shared by both callbacks. A calendar sync is skipped while either flag is set, and
 * a full sync claims its flag and then waits for any running calendar sync to finish.
 */
using System;
using System.Threading;
using Zaldatec.Catalog.Config;
using Zaldatec.Catalog.Providers;
using Zaldatec.Catalog.Settings;
using Zaldatec.Catalog.SyncService.CatalogConnectors.RestApi;
using Zaldatec.Catalog.SyncService.SyncWorkers;
using Statics = Zaldatec.Catalog.Statics;

namespace Zaldatec.Catalog.SyncLib.Workers
{
    [Obsolete("Use WorkerExQuartz instead")]
    class WorkerEx : IWorker
    {
        private readonly Statics.ILogger _logger;
        private readonly SyncSettings _settings;
        private readonly ISyncWorkerFactory _syncWorkerFactory;
        private Timer _mainTimer;
        private Timer _scheduleTimer;
        private volatile ISyncWorker _activeCalendarSyncWorker;
        private volatile ISyncWorker _activeFullSyncWorker;

        /// <summary>
        /// MinValue marks that no full sync has completed yet; it is set only when a full sync
        /// returns without throwing.
        /// </summary>
        private DateTime _lastFullSyncTime = DateTime.MinValue;

        public WorkerEx(SyncSettings settings, ISyncWorkerFactory syncWorkerFactory, Statics.ILogger logger)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }
            if (syncWorkerFactory == null)
            {
                throw new ArgumentNullException("syncWorkerFactory");
            }
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }
            _settings = settings;
            _syncWorkerFactory = syncWorkerFactory;
            _logger = logger;
        }

        /// <summary>
        /// On failure the partly created timers are torn down and false is returned.
        /// </summary>
        public bool start()
        {
            try
            {
                _logger.LogInfo("Starting worker...", true);

                StartWorker();

                _logger.LogSuccess("Worker started successfully");
                return true;
            }
            catch (Exception e)
            {
                _logger.LogError("Failed to start worker: ", e);
                StopWorker();
                return false;
            }
        }



        public bool stop()
        {
            try
            {
                _logger.LogInfo("Stopping worker...", true);
                StopWorker();

                _logger.LogSuccess("Worker is likely to shutdown properly.");
                return true;
            }
            catch (Exception e)
            {
                _logger.LogError("Errors occured during shutdown", e);
                return true;
            }
        }

        /// <summary>
        /// One instance is shared by both timer callbacks; each sync receives its SyncState and
        /// stores the state it returns.
        /// </summary>
        public class WorkerState
        {
            public SyncSettings Settings { get; set; }
            public ISyncState SyncState { get; set; }
        }

        private void StartWorker()
        {
            var state = new WorkerState
            {
                Settings = _settings
            };

            // Due time 0 makes the first tick run a full sync, because no full sync has completed
            // yet.
            _scheduleTimer = new System.Threading.Timer(ScheduleSync, state, 0, 15 * 1000);
            // The main timer is created disarmed and armed only after the field is assigned, so
            // UpdateTimer, called at the end of the first callback, finds _mainTimer set and
            // re-arms it.
            _mainTimer = new System.Threading.Timer(PerformSubscriptions, state, Timeout.Infinite,
                Timeout.Infinite);
            _mainTimer.Change(0, _settings._timerInterval);
        }

        private void ScheduleSync(object state)
        {
            var workerState = state as WorkerState;

            if (workerState == null)
            {
                return;
            }

            // Only hour and minute are compared, so a full sync is due during the whole minute
            // matching ContactSyncTime, which spans about four 15-second ticks.
            var tsNow = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, 0);
            var tsContactSync = new TimeSpan(workerState.Settings.ContactSyncTime.Hour, workerState.Settings.ContactSyncTime.Minute, 0);

            var tsLastSync = new TimeSpan(_lastFullSyncTime.Hour, _lastFullSyncTime.Minute, 0);

            if (_lastFullSyncTime == DateTime.MinValue || TimeSpan.Compare(tsContactSync,tsNow) == 0)
            {
                // This test stops repeats within that minute. With ContactSyncTime 02:30, a sync
                // finishing at 02:30:40 sets _lastFullSyncTime to 02:30, so the 02:30:50 tick sees
                // a zero difference on the same date and is skipped. A sync still running is
                // caught by the busy check in DoFullSync.
                if (tsNow.Subtract(tsLastSync) >= new TimeSpan(0, 1, 0) || _lastFullSyncTime.Date != DateTime.Today)
                {
                    _logger.LogInfo(">>> Starting scheduled sync", true);
                    try
                    {
                        DoFullSync(workerState);
                    }
                    catch (Exception e)
                    {
                        _logger.LogError(e.ToString());
                    }
                }
            }
        }

        private void StopWorker()
        {
            if (_mainTimer != null)
            {
                // Disarmed before disposal; Dispose does not wait for a callback already running,
                // which the aborts below reach through the busy fields.
                _mainTimer.Change(Timeout.Infinite, Timeout.Infinite);
                _mainTimer.Dispose();
                _mainTimer = null;
            }

            if (_scheduleTimer != null)
            {
                _scheduleTimer.Dispose();
                _scheduleTimer = null;
            }

            FullSyncWorkerAbort();
            CalendarSyncWorkerAbort();
        }

        private void PerformSubscriptions(object state)
        {
            var workerState = state as WorkerState;

            if (workerState == null)
            {
                throw new ArgumentException("Invalid worker state");
            }

            // Skips while a full sync holds or waits on its flag, and while an earlier calendar
            // tick is still running.
            if (_activeFullSyncWorker != null || _activeCalendarSyncWorker != null)
            {
                _logger.LogInfo("Calendar sync already in progress. Skipping sync request", true);
                return;
            }

            try
            {
                _activeCalendarSyncWorker = _syncWorkerFactory.Create();
                workerState.SyncState = _activeCalendarSyncWorker.CalendarSync(workerState.SyncState);
                // Cleared here only on success; the catch clears it through
                // CalendarSyncWorkerAbort, which also asks the worker to abort.
                _activeCalendarSyncWorker = null;
            }
            catch (Exception e)
            {
                CalendarSyncWorkerAbort();
                _logger.LogError("Exception occured during calendar sync: " + e.Message);
                _logger.LogDebug(e.ToString());
            }

            // Settings reload after every tick, successful or not, and the interval is read again.
            // With 60000 ms, a sync running from 10:00:00 to 10:00:20 makes the next tick due at
            // 10:01:20.
            workerState.Settings.Load();
            
            UpdateTimer(_settings._timerInterval);
        }

        private void DoFullSync(object state)
        {
            var workerState = state as WorkerState;

            if (workerState == null)
            {
                throw new ArgumentException("Invalid worker state");
            }

            if (_activeFullSyncWorker != null)
            {
                _logger.LogInfo(string.Format("Full sync already in progress. Skipping sync request. Last full sync: {0}", _lastFullSyncTime), true);
                return;
            }

            try
            {
                // Claiming the flag before waiting makes new calendar ticks skip, so the 500 ms
                // polling below only has to outlast the calendar sync already in flight.
                _activeFullSyncWorker = _syncWorkerFactory.Create();
                while (_activeCalendarSyncWorker != null)
                {
                    Thread.Sleep(500);
                }
                workerState.SyncState = _activeFullSyncWorker.FullSync(workerState.SyncState);
                _activeFullSyncWorker = null;
                _lastFullSyncTime = DateTime.Now;
            }
            catch (Exception e)
            {
                _logger.LogError("Exception occured during full sync", e);
                FullSyncWorkerAbort();
            }
            workerState.Settings.Load();
        }


        private void CalendarSyncWorkerAbort()
        {
            // Reading the volatile field once into a local keeps the null check and AbortSync on
            // the same instance, and the flag is cleared before the abort call runs.
            ISyncWorker worker = _activeCalendarSyncWorker;
            _activeCalendarSyncWorker = null;
            if (worker!=null)
            {
                worker.AbortSync();
            }
        }

        private void FullSyncWorkerAbort()
        {
            // Same read-clear-abort order as CalendarSyncWorkerAbort, applied to the full sync
            // flag.
            ISyncWorker worker = _activeFullSyncWorker;
            _activeFullSyncWorker = null;
            if (worker != null)
            {
                worker.AbortSync();
            }
        }

        private void UpdateTimer(int timerInterval)
        {
            // Copied to a local because StopWorker may null the field concurrently; after a stop
            // this returns without re-arming.
            Timer timer = _mainTimer;
            if (timer == null)
            {
                return;
            }
            _logger.LogDebug(string.Format("tmr.Change({0},) called, next invocation is at {1}", timerInterval, DateTime.Now.AddMilliseconds(timerInterval).ToLongTimeString()));
            timer.Change(timerInterval, timerInterval);
        }
    }
}
