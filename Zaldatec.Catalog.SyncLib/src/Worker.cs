/*
 * Runs a catalog synchronization driven by timers. A full export reads every catalog item from a
 * provider, drops excluded ones, sends the contacts to a calendar service, then collects each
 * contact's calendar and queues the calendars in batches as work items. A changed-data export
 * queues only the calendars of contacts reported as changed. A single work-loop thread drains the
 * queue and hands each item to the thread pool, where SendCalData sends it and re-queues it on
 * failure. Shared flags and counters coordinate the timer callbacks, the loop and the pool
 * senders. stop() sets IsStopping, which the exports and the loop check in order to wind down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using Zaldatec.Catalog.Providers;
using Zaldatec.Catalog.Settings;
using JalriZo.iCalendar;
using Calendar = JalriZo.iCalendar.Calendar;
using System.Diagnostics;
using System.Globalization;
using System.Collections;
using System.IO;

namespace Zaldatec.Catalog.SyncLib
{
    public class Worker : IWorker
    {
        #region Private variables
        private SyncSettings _settings;
        private ICalendarServiceFactory _calendarServiceFactory;
        private IProviderFactory _providerFactory;

        private Statics.ILogger _logger;
        

        /// <summary>
        /// Items are added and removed only through Enqueue and Dequeue, which lock the Worker
        /// instance because they are marked Synchronized.
        /// </summary>
        private Queue<WorkItem> queue;
        /// <summary>
        /// Null when no loop is running. It is created in the Synchronized
        /// EnsureWorkLoopThreadRunning and cleared under lock(this) in WorkLoop, so both use the
        /// same monitor.
        /// </summary>
        private Thread WorkLoopThread;
        
        /// <summary>
        /// In tracking mode this timer drives ExportChangedData and is first armed by UpdateTimer
        /// after the first full export; otherwise it drives ExportAllData.
        /// </summary>
        private Timer _mainTimer; // main timer of the "right" interval, ticks for immediate changes when configured, for only changes when tracked, for watch period otherwise
        /// <summary>
        /// Created only in tracking mode. After each full export it is re-armed to
        /// GetCatalogScheduledTime milliseconds from then, with period _timerCatalogDataInterval.
        /// </summary>
        private Timer tmrCatalogData; //ticks at catalog import time.

        /// <summary>
        /// The thread currently running an export, recorded so that stop() can abort it; it is
        /// reset to null in each export's finally block.
        /// </summary>
        private Thread syncThread;
        
        /// <summary>
        /// True while an export is reading and collecting data; it keeps WorkLoop alive even while
        /// the queue is empty.
        /// </summary>
        private bool _isGatheringData;
        /// <summary>
        /// Number of pool callbacks still sending. WorkLoop increments it before queueing a
        /// callback and SendCalData decrements it in its finally block.
        /// </summary>
        private int _runningWorkerThreads;      
        /// <summary>
        /// Set when an export starts gathering and recomputed only when WorkLoop ends. While it is
        /// true, new exports defer, except that a full export may pre-empt a changed-data export.
        /// </summary>
        private bool _isBusy;
        /// <summary>
        /// Volatile because ExportAllData polls it from another timer thread while waiting for a
        /// changed-data export to finish.
        /// </summary>
        private volatile bool _isExportChangedDataThreadRunning;

        private bool _isStopping;

        #endregion

        /// <summary>
        /// Pairs a dequeued work item with the sync state, so both reach the single-argument
        /// thread-pool callback.
        /// </summary>
        class WorkLoopState
        {
            public WorkerState State { get; set; }
            public WorkItem Item { get; set; }
        }

        public bool isBusy
        {
            get { return _isBusy; }
            set { _isBusy = value; }
        }

        /// <summary>
        /// Set by stop(). WorkLoop checks it, each export's ShouldStop checks it, and the timer
        /// re-arming in the finally blocks checks it.
        /// </summary>
        public bool IsStopping
        {
            get { return _isStopping; }
            set { _isStopping = value; }
        }

        /// <summary>
        /// Set by ExportAllData to ask a running ExportChangedData to end early; only that export's
        /// ShouldStop reads it.
        /// </summary>
        private volatile bool _stopChangedDataExport;
        

        /// <summary>
        /// Because the method is Synchronized, the null check and the thread creation are atomic
        /// with respect to the lock(this) in WorkLoop and start(), so at most one loop thread
        /// exists at a time. A second export that starts while the loop is still draining only gets
        /// the log line.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private void EnsureWorkLoopThreadRunning(WorkerState state)
        {
            if (this.WorkLoopThread == null)
            {
                this.WorkLoopThread = new Thread(WorkLoop);
                this.WorkLoopThread.Start(state);
            }
            else
            {
                this._logger.Log("WorkLoopThread was existing!", EventLogEntryType.Information, true);
            }
        }

        /// <summary>
        /// Start() creates one instance and passes it to every timer it sets up, so the full and
        /// changed exports share the same subscription list and SyncStartTime.
        /// </summary>
        class WorkerState
        {
            public SyncSettings Settings { get; set; }
            /// <summary>
            /// Moved to the end time of each full export. For Domino, the changed-data query uses
            /// it as its "since" time and advances it.
            /// </summary>
            public DateTime SyncStartTime { get; set; }
            public URISubscriptions<SubscriptionUri> subscriptionList { get; private set; }

            public WorkerState()
            {
                subscriptionList = new URISubscriptions<SubscriptionUri>();
            }
        }

        /// <summary>
        /// Polls every 500 ms and dispatches at most one queued item per pass, so with a long queue
        /// items go out at about two per second.
        /// </summary>
        private void WorkLoop(object state)
        {
            var workerState = state as WorkerState;
            if (workerState == null)
            {
                return;
            }

            try
            {
                // Running senders keep the loop alive because a failed send re-queues its item, so
                // the loop must not quit while a sender could still add work.
                while ((_isGatheringData || _runningWorkerThreads > 0 || this.queue.Count > 0) && !this.IsStopping)
                {
                    Thread.Sleep(500);

                    if (this.queue.Count > 0)
                    {
                        var item = Dequeue();
                        if (item != null)
                        {
                            // The counter goes up before the callback is queued. Otherwise, with
                            // the queue just emptied and the sender not yet counted, the loop
                            // condition could fail and the loop could end while a re-queue was
                            // still possible.
                            IncrementWorkerThreads();
                            System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(SendCalDataDelegate), new WorkLoopState() { Item = item, State = workerState });
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                this._logger.Log(String.Format("WorkLoop quit after error: {0}", exc.ToString()), EventLogEntryType.Error, false);
            }
            finally
            {
                lock (this) // an export may have found this thread ending: its data gets a new loop
                {
                    this.WorkLoopThread = null;
                    // An export or a re-queue may have added work after the loop condition last
                    // failed. isBusy therefore stays set and a fresh loop starts, unless the
                    // Worker is stopping.
                    this.isBusy = (_isGatheringData || this.queue.Count > 0) && !this.IsStopping;
                    if (this.isBusy)
                    {
                        // Monitor locks are re-entrant, so calling this Synchronized method while
                        // holding lock(this) does not block. Since WorkLoopThread was just set to
                        // null, a new thread is created.
                        EnsureWorkLoopThreadRunning(workerState);
                    }
                }
            }
        }


        /// <summary>
        /// Synchronized so that the increment on the loop thread and the decrement on pool threads
        /// do not race on the counter.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private void IncrementWorkerThreads()
        {
            _runningWorkerThreads++;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private void DecrementWorkerThreads()
        {
            _runningWorkerThreads--;
        }

        /// <summary>
        /// Returns null when the queue is empty, and WorkLoop skips the dispatch in that case.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private WorkItem Dequeue()
        {
            if (queue.Count > 0)
            {
                var item = queue.Dequeue();
                Console.WriteLine("Item removed from queue. Queue now contains {0} work item(s).", queue.Count);
                return item;
            }
            return null;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private void Enqueue(WorkItem Item)
        {
            queue.Enqueue(Item);
            Console.WriteLine("Item added to queue. Queue now contains {0} work item(s).", queue.Count);
        }


        /// <summary>
        /// Captured from the constructing thread's culture. Each export assigns it to the pool
        /// thread running its timer callback.
        /// </summary>
        private CultureInfo defaultCulture = CultureInfo.CurrentCulture;

        #region Constructors

        /// <summary>
        /// Only stores the dependencies and creates the queue; no timer or thread starts until
        /// start().
        /// </summary>
        public Worker(SyncSettings settings, ICalendarServiceFactory calendarServiceFactory, IProviderFactory providerFactory, Statics.ILogger logger)
        {
            this._settings = settings;
            this._calendarServiceFactory = calendarServiceFactory;
            this._providerFactory = providerFactory;

            this._logger = logger;

            this.queue = new Queue<WorkItem>();
        }

        #endregion

        /// <summary>
        /// Sets up the timers, then waits for the loop thread only if one exists at that moment.
        /// Returns true in either case.
        /// </summary>
        public bool start()
        {
            this.StartSync(new WorkerState() { Settings = this._settings, SyncStartTime = DateTime.Now });

            Thread workLoopThread;
            // If the first timer callback has not yet created the loop, the local variable is null
            // and start() returns without waiting.
            lock (this) { workLoopThread = WorkLoopThread; } // started, or null: a timer may be creating it right now
            if (workLoopThread != null)
            {
                workLoopThread.Join();
            }

            return true;
        }

        /// <summary>
        /// Change(0, Infinite) makes each timer fire once more immediately with no period. A
        /// callback that reaches its ShouldStop check then sees IsStopping and runs StopSync, which
        /// unsubscribes and disposes the timers.
        /// </summary>
        public bool stop()
        {
            try
            {
                this.IsStopping = true;

                if (this._mainTimer != null)
                {
                    this._mainTimer.Change(0, Timeout.Infinite);
                }

                if (this.tmrCatalogData != null)
                {
                    this.tmrCatalogData.Change(0, Timeout.Infinite);
                }

                // Only threads in the Running state are aborted. A thread inside Thread.Sleep
                // reports WaitSleepJoin and is left to notice IsStopping on its own.
                if (this.syncThread != null && this.syncThread.ThreadState == System.Threading.ThreadState.Running)
                {
                    this.syncThread.Abort();
                }

                if (this.WorkLoopThread != null && this.WorkLoopThread.ThreadState == System.Threading.ThreadState.Running)
                {
                    this.WorkLoopThread.Abort();
                }

                _logger.LogSuccess("Service is likely to shutdown properly.");

                return true;
            }
            catch (Exception exc)
            {
                // Shutdown errors are only logged, and true is still returned.
                _logger.LogSuccess("Errors occured during shutdown. " + exc.Message);

                return true;
            }
        }

        #region Sync

        #region Start / Stop

        /// <summary>
        /// In tracking mode, the full-export timer fires once now with no period. The main timer is
        /// created disarmed, so changed-data exports begin only after ExportAllData's finally block
        /// arms it.
        /// </summary>
        private void StartSync(WorkerState state)
        {
            if (state.Settings.IsTrackingChanges())
            {
                this.tmrCatalogData = new System.Threading.Timer(ExportAllData, state, Timeout.Infinite, Timeout.Infinite);

                this.tmrCatalogData.Change(0, Timeout.Infinite);

                this._mainTimer = new Timer(ExportChangedData, state, Timeout.Infinite, Timeout.Infinite);

                return;
            }

            this._mainTimer = new Timer(ExportAllData, state, Timeout.Infinite, Timeout.Infinite);
            // Example: with _timerInterval of 60000, the first full export runs at once and later
            // ticks come every 60 s. Each export also resets the timer through UpdateTimer, which
            // counts 60 s from the export's end.
            this._mainTimer.Change(0, state.Settings._timerInterval);
        }

        /// <summary>
        /// Runs on an export thread through ShouldStop. It unsubscribes only when subscriptions
        /// exist, then disposes and nulls both timers. The later timer re-arming is skipped because
        /// IsStopping is already true.
        /// </summary>
        private void StopSync(WorkerState state)
        {
            SyncSettings settings = state.Settings;

            Console.WriteLine("Stopping sync");

            if (state.subscriptionList.Counter > 0)
            {
                UnSubscribe(state.subscriptionList, settings, this._providerFactory);
            }

            if (this._mainTimer != null)
            {
                this._mainTimer.Dispose();
                this._mainTimer = null;
            }

            if (this.tmrCatalogData != null)
            {
                this.tmrCatalogData.Dispose();
                this.tmrCatalogData = null;
            }
        }

        /// <summary>
        /// Serves as the ShouldStop check for exports. It is evaluated before gathering starts and
        /// before each contact's calendar is read.
        /// </summary>
        private bool StopSyncIfIsStopping(WorkerState ws)
        {
            if (this.IsStopping)
            {
                StopSync(ws);
                return true;
            }
            return false;
        }

        #endregion

        #region Export

        /// <summary>
        /// Timer callback adapter; a state object that is not a WorkerState is ignored.
        /// </summary>
        private void ExportAllData(object State)
        {
            var workerState = State as WorkerState;
            if (workerState == null)
            {
                return;
            }

            ExportAllData(workerState);
        }

        /// <summary>
        /// Performs the same read-and-send as ExportAllData, but it does not pre-empt a
        /// changed-data export and does not re-arm either timer afterwards.
        /// </summary>
        private void ExportContactData(WorkerState ws)
        {
            SyncSettings settings = ws.Settings;
            URISubscriptions<SubscriptionUri> subscriptionList = ws.subscriptionList;

            if (isBusy)
            {
                this._logger.Log(String.Format("Busy. Delaying start of contact data export. ({0})", DateTime.Now), EventLogEntryType.Information, false);
                return;
            }
            this._logger.Log(String.Format("Starting contact sync. ({0})", DateTime.Now), EventLogEntryType.Information, false);

            ShouldStop shouldStop = () => this.StopSyncIfIsStopping(ws);


            OnCatalogDataReceived onCatalogDataReceived = vcs =>
            {
                SendContactData(vcs, settings, this._logger);
                ClearSubscriptions(subscriptionList, settings, this._providerFactory, this._logger);
            };


            OnCalendarDataReceived onCalendarDataReceived = vc =>
            {
                if (settings.IsExchangeWithSubscription())
                {
                    new SubscriptionsManager(settings, this._providerFactory, this._logger, subscriptionList).CreateSubscription(vc);
                }
            };

            GetContacts getContacts = () => this._providerFactory.Create(settings, null).GetAllCatalogItems();


            try
            {
                Thread.CurrentThread.CurrentCulture = defaultCulture;

                // Recorded before the stop check, so stop() can abort this thread while it
                // gathers.
                this.syncThread = Thread.CurrentThread;

                if (shouldStop()) { return; }

                // Both flags are set before the loop thread is ensured; otherwise the new loop
                // could see nothing to do and exit at once.
                this.isBusy = true;
                this._isGatheringData = true;

                EnsureWorkLoopThreadRunning(ws);
                PerformSynch(settings, this._providerFactory, this._logger, Enqueue, shouldStop, onCatalogDataReceived, onCalendarDataReceived, getContacts);
            }
            catch (Exception exc)
            {
                this._logger.LogError("Error occured:\n" + exc.ToString());
            }
            finally
            {
                this.syncThread = null;


                this._isGatheringData = false;

                ws.SyncStartTime = DateTime.Now;
            }
        }


        /// <summary>
        /// PerformSynch is static and receives these delegates, so each export mode supplies its
        /// own read, stop check and callbacks.
        /// </summary>
        private delegate void OnCatalogDataReceived(vCards vcs);
        private delegate void OnCalendarDataReceived(vCard vc);
        private delegate void EnqueueWorkItemDelegate(WorkItem item);
        private delegate bool ShouldStop();
        private delegate vCards GetContacts();

        /// <summary>
        /// If the Worker is busy because a changed-data export is running, this export asks it to
        /// stop. It waits in 100 ms steps until that export's finally block clears the running
        /// flag, then proceeds even though the loop may still be draining. Any other busy case
        /// defers to the next tick.
        /// </summary>
        private void ExportAllData(WorkerState ws)
        {
            SyncSettings settings = ws.Settings;
            URISubscriptions<SubscriptionUri> subscriptionList = ws.subscriptionList;

            if (isBusy)
            {
                // A second full export that arrives while one is already waiting finds
                // _stopChangedDataExport set and falls through to the deferring branch.
                if (this._isExportChangedDataThreadRunning && !this._stopChangedDataExport)
                {
                    this._stopChangedDataExport = true;
                    while (this._isExportChangedDataThreadRunning)
                    {
                        Thread.Sleep(100);
                    }
                    this._stopChangedDataExport = false;
                }
                else
                {
                    this._logger.Log(String.Format("Busy. Delaying start of full data export. ({0})", DateTime.Now), EventLogEntryType.Information, false);
                    return;
                }
            }
            else
            {
                this._logger.Log(String.Format("Starting full sync. ({0})", DateTime.Now), EventLogEntryType.Information, false);
            }


            ShouldStop shouldStop = () => this.StopSyncIfIsStopping(ws);


            // Every full read sends all contacts, then unsubscribes and empties the subscription
            // list. Subscriptions are then recreated by onCalendarDataReceived for each contact
            // whose calendar is collected.
            OnCatalogDataReceived onCatalogDataReceived = vcs =>
            {
                SendContactData(vcs, settings, this._logger);
                ClearSubscriptions(subscriptionList, settings, this._providerFactory, this._logger);
            };


            OnCalendarDataReceived onCalendarDataReceived = vc =>
            {
                if (settings.IsExchangeWithSubscription())
                {
                    new SubscriptionsManager(settings, this._providerFactory, this._logger, subscriptionList).CreateSubscription(vc);
                }
            };

            GetContacts getContacts = () => this._providerFactory.Create(settings, null).GetAllCatalogItems();


            try
            {
                Thread.CurrentThread.CurrentCulture = defaultCulture;

                this.syncThread = Thread.CurrentThread;

                if (shouldStop()) { return; }

                this.isBusy = true;
                this._isGatheringData = true;

                EnsureWorkLoopThreadRunning(ws);
                PerformSynch(settings, this._providerFactory, this._logger, Enqueue, shouldStop, onCatalogDataReceived, onCalendarDataReceived, getContacts);
            }
            catch (Exception exc)
            {
                this._logger.LogError("Error occured:\n" + exc.ToString());
            }
            finally
            {
                this.syncThread = null;

                // The timer is re-armed even after an error. In non-tracking mode this restarts
                // the period from now; in tracking mode it first arms the changed-data timer.
                if (!this.IsStopping)
                {
                    UpdateTimer(settings._timerInterval);
                }

                // Example: if GetCatalogScheduledTime returns 3600000, the next full export fires
                // one hour from now and then every _timerCatalogDataInterval milliseconds.
                if (settings.IsTrackingChanges() && !this.IsStopping)
                {
                    var msScheduledTime = settings.GetCatalogScheduledTime();
                    this._logger.LogDebug(string.Format("tmrCatalogData.Change({0},{1}) called. next invocation is at {2}", msScheduledTime, settings._timerCatalogDataInterval, DateTime.Now.AddMilliseconds(msScheduledTime).ToLongTimeString()));
                    tmrCatalogData.Change(msScheduledTime, settings._timerCatalogDataInterval);
                }


                // Cleared after the timers are re-armed. WorkLoop then ends once the queue is
                // empty and no sender is running.
                this._isGatheringData = false;

                ws.SyncStartTime = DateTime.Now;
            }
        }


        private void ExportChangedData(object State)
        {
            var workerState = State as WorkerState;
            if (workerState == null)
            {
                return;
            }

            ExportChangedData(workerState);
        }

        /// <summary>
        /// Reads only contacts reported as changed. Its contact and calendar callbacks are empty,
        /// so it sends no contacts, leaves subscriptions unchanged and queues calendars only for
        /// the changed contacts.
        /// </summary>
        private void ExportChangedData(WorkerState ws)
        {
            SyncSettings settings = ws.Settings;
            URISubscriptions<SubscriptionUri> subscriptionList = ws.subscriptionList;

            if (isBusy)
            {
                this._logger.Log(String.Format("Busy. Delaying start of changed data sync. ({0})", DateTime.Now), EventLogEntryType.Information, false);
                return;
            }
            this._logger.Log(String.Format("Starting changed data sync. ({0})", DateTime.Now), EventLogEntryType.Information, false);


            // Also true once a full export has requested pre-emption, which makes the calendar
            // loop return early.
            ShouldStop shouldStop = () =>
            {
                if (this.StopSyncIfIsStopping(ws))
                {
                    return true;
                }
                if (this._stopChangedDataExport)
                {
                    return true;
                }
                return false;
            };


            OnCatalogDataReceived onCatalogDataReceived = vcs =>
            {
            };


            OnCalendarDataReceived onCalendarDataReceived = vc =>
            {
            };

            // Passes SyncStartTime by ref. For Exchange the value comes back unchanged; for Domino
            // it is advanced to the time after the query.
            GetContacts getContacts = () =>
            {
                this._logger.LogDebug(string.Format("Getting changed calendar items. Each retrieval will pause for {0} ms", settings._calendarDelay));

                var provider = this._providerFactory.Create(settings, null);

                DateTime syncStartTimeForDomino = ws.SyncStartTime;
                var cs = GetUpdatedCatalogItems(subscriptionList, settings, provider, this._logger, ref syncStartTimeForDomino);
                ws.SyncStartTime = syncStartTimeForDomino;
                
                
                return cs;
            };


            try
            {
                Thread.CurrentThread.CurrentCulture = defaultCulture;

                this.syncThread = Thread.CurrentThread;

                if (shouldStop()) { return; }

                this.isBusy = true;
                this._isGatheringData = true;

                EnsureWorkLoopThreadRunning(ws);

                // Set only after isBusy, so a full export that sees isBusy can also see this flag.
                // If the stop check returned early, the finally block still clears it.
                this._isExportChangedDataThreadRunning = true;

                var provider = this._providerFactory.Create(settings, null);
                // With an Exchange subscription and a provider implementing the collector factory
                // interface, nothing is gathered here. The finally block still re-arms the timer
                // and renews the subscriptions.
                if (settings.IsExchangeWithSubscription() && provider is Providers.Exchange2010ChangesCollector.IExchange2010CalendarChangesCollectorFactory)
                {
                    // It is too early to collect data from notifications now, the service has just started.
                }
                else
                {
                    PerformSynch(settings, this._providerFactory, this._logger, Enqueue, shouldStop, onCatalogDataReceived, onCalendarDataReceived, getContacts);
                }
            }
            catch (Exception exc)
            {
                this._logger.LogError("Error occured:\n" + exc.ToString());
            }
            finally
            {
                this.syncThread = null;

                if (!this.IsStopping)
                {
                    UpdateTimer(settings._timerInterval);
                }

                // Subscription lifetimes are renewed after every changed-data tick unless the
                // Worker is stopping, with _calendarDelay passed as the delay.
                if (!this.IsStopping)
                    RenewSubscriptionLifeTime(subscriptionList, settings, this._providerFactory, settings._calendarDelay, this._logger);

                this._isGatheringData = false;
                // Clearing this flag last is what releases a full export waiting in its 100 ms
                // loop.
                this._isExportChangedDataThreadRunning = false;
            }
        }



        /// <summary>
        /// Reads contacts, removes excluded ones, hands them to onCatalogDataReceived, then
        /// collects calendars unless the sync is limited to contacts. A read failure is rethrown
        /// wrapped, so the calling export logs it and its finally block still re-arms the timers.
        /// </summary>
        private static void PerformSynch(SyncSettings settings, IProviderFactory providerFactory, Statics.ILogger logger, EnqueueWorkItemDelegate enqueue, ShouldStop shouldStop, OnCatalogDataReceived onCatalogDataReceived, OnCalendarDataReceived onCalendarDataReceived, GetContacts getContacts)
        {
            DateTime startSyncTime = DateTime.Now;
            StringBuilder elapsedTimeInfo = new StringBuilder();

            logger.Log("About to retrieve catalog items", EventLogEntryType.Information, true);

            vCards AllvCards = null;
            try
            {
                AllvCards = getContacts();
            }
            catch (Exception exc)
            {
                logger.Log(string.Format("Error occured while reading catalog items. Error: {0}", exc.ToString()), EventLogEntryType.Error, false);

                throw new Exception("Error occured while reading catalog items.", exc); // can happen if the web service can't be reached. We need to abort the sync.
            }

            // With no items, the method returns before sending anything, and no success line is
            // logged.
            if (AllvCards.Count == 0)
            {
                logger.Log("No catalog items returned.", EventLogEntryType.Information, true);
                return;
            }
            // elapsedTimeInfo collects summary lines from this method and from
            // CollectCalendarData; they are appended to the final success log.
            elapsedTimeInfo.AppendFormat("Collected {0} users.{1}", AllvCards.Count, Environment.NewLine);
            logger.Log("About to remove excluded vcards", EventLogEntryType.Information, true);

            // The returned count is only logged; AllvCards is passed on to the steps that follow.
            var excv = RemoveExcludedvCards(AllvCards, settings);

            logger.Log(string.Format("Removed {0} excluded vcards", excv), EventLogEntryType.Information, true);

            onCatalogDataReceived(AllvCards);

            // When SyncContactsOnly is set, no calendar work items are queued, but the run is
            // still logged as completed.
            if (!settings.SyncContactsOnly)
            {
                CollectCalendarData(AllvCards, settings, providerFactory, logger, shouldStop, onCalendarDataReceived, elapsedTimeInfo, enqueue);
            }

            TimeSpan elapsedTime = CalculateElapsedTime(startSyncTime);
            logger.LogSuccess(String.Format("Run successfully completed. Completed in {0}. {1}", elapsedTime.ToString(), Environment.NewLine + elapsedTimeInfo.ToString()));
        }

        /// <summary>
        /// Exchange providers poll their subscriptions, and Domino queries for calendars changed
        /// since the given time. Any other provider type returns an empty list, so PerformSynch
        /// logs that no items were returned.
        /// </summary>
        private vCards GetUpdatedCatalogItems(URISubscriptions<SubscriptionUri> subscriptionList, SyncSettings settings, ProviderBase provider, Statics.ILogger logger, ref DateTime syncStartTimeForDomino)
        {
            vCards allvCards = new vCards();

            if (settings.IsExchangeProviderType())
            {
                return GetUpdatedCatalogItemsForExchange(subscriptionList, settings, provider, logger);
            }
            else if (settings._providerType == Provider.Domino)
            {
                allvCards = provider.GetContactsWithUpdatedCalender(syncStartTimeForDomino);
                // Example: with a since-time of 10:00 and a query that ends at 10:02, the next
                // changed export queries from 10:02.
                syncStartTimeForDomino = DateTime.Now;
            }

            return allvCards;
        }

        /// <summary>
        /// Polls each subscription by index. An entry flagged Updated, whether by this poll or
        /// earlier, is reported once and then reset. A failing contact is logged and skipped, and
        /// because the exception bypasses the Sleep, no delay follows it.
        /// </summary>
        private static vCards GetUpdatedCatalogItemsForExchange(URISubscriptions<SubscriptionUri> subscriptionList, SyncSettings settings, ProviderBase provider, Statics.ILogger logger  )
        {
            vCards updatedContacts = new vCards();

            if (!settings.IsExchangeProviderType())
            {
                return updatedContacts;
            }

            for (int i = 0; i < subscriptionList.Counter; i++)
            {
                try
                {
                    // We need this work-around because we use exchange impersonation, which means
                    // that we need to query subscriptions for one contact at a time.
                    // We can't query a list of subscriptions and get a list of notifications back for
                    // each of the subscriptions, since the list must two or more subscriptions registered
                    // by the same user.
                    string subscriptionUri = subscriptionList[i].Uri;
                    bool dataChanged = provider.PollSubscriptions(subscriptionList[i].VC, ref subscriptionUri,
                                                                  subscriptionList[i].SubscriptionId);

                    if (settings.IsExchange2007orAboveProviderType())
                    {
                        // The exchange subscription for this contact may have been renewed.
                        // If it has, then we need to update subscriptionList with the new
                        // subscription or we will subsequently extend the life of the old
                        // subscription instead.
                        subscriptionList[i].Uri = subscriptionUri;
                    }

                    if (dataChanged)
                    {
                        logger.Log(
                            string.Format("User: {0} - Data changed: {1}", subscriptionList[i].VC.FormattedName,
                                          dataChanged), EventLogEntryType.Information, true);
                        subscriptionList[i].Updated = true;
                    }
                    if (subscriptionList[i].Updated)
                    {
                        updatedContacts.Add(subscriptionList[i].VC);
                        subscriptionList[i].Updated = false;
                    }
                    Thread.Sleep(settings._calendarDelay);
                }
                catch (Exception exc)
                {
                    logger.LogError(string.Format(
                        "Exception occured while polling for changes. {0} is not added to list of users with changed calendars. Exception: {1}",
                        subscriptionList[i].VC.FormattedName, exc.ToString()));
                }
            }

            return updatedContacts;
        }


        /// <summary>
        /// Lowers the process priority to BelowNormal, then reads each contact's calendar in turn,
        /// waiting _calendarDelay before each one. Calendars are grouped into work items every
        /// _userBatch successes when batching is enabled. Example: with _userBatch 50 and 120
        /// successes, items go out at 50 and 100, and the last 20 are queued after the loop.
        /// </summary>
        private static void CollectCalendarData(vCards AllvCards, SyncSettings settings, IProviderFactory providerFactory, Statics.ILogger logger, ShouldStop shouldStop, OnCalendarDataReceived onCalendarDataReceived, StringBuilder sb, EnqueueWorkItemDelegate enqueue )
        {

            int totalEventsCount = 0;
            int successCount = 0;
            int errorCount = 0;

            List<Tuple<vCard, Calendar>> data = new List<Tuple<vCard, Calendar>>();

            System.Diagnostics.Process.GetCurrentProcess().PriorityClass = System.Diagnostics.ProcessPriorityClass.BelowNormal;

            var provider = providerFactory.Create(settings, null);

            logger.Log("About to collect calendardata", EventLogEntryType.Information, true);
            
            foreach (vCard vc in AllvCards)
            {
                if (shouldStop())
                {
                    // Stopping returns at once. The current partial batch is not queued and no
                    // summary line is added.
                    return;
                }

                

                Thread.Sleep(settings._calendarDelay);

                try
                {
                    logger.Log(string.Format("About to collect calendardata for {0}", vc.FormattedName), EventLogEntryType.Information, true);

                    Calendar cal = CollectCalendarData(vc, settings, provider, logger);

                    if (cal == null)
                    {
                        // A null calendar counts as neither a success nor an error.
                        continue;
                    }

                    data.Add(new Tuple<vCard, Calendar>(vc, cal));

                    int eventCount = cal.Components.Count;
                    logger.Log(string.Format("Collected {0} items for {1} OK", eventCount, vc.FormattedName), EventLogEntryType.Information, true);                    
                    onCalendarDataReceived(vc);

                    totalEventsCount += eventCount;
                    successCount++;

                    if (successCount % settings._userBatch == 0 && settings._batchEnabled)
                    {
                        // A batch failure rethrown by CreateAndEnqueueWorkItem lands in the catch
                        // below and is counted as an error for this contact.
                        CreateAndEnqueueWorkItem(data, logger, enqueue);
                        data.Clear();
                    }
                }
                catch (Exception exc)
                {
                    errorCount++;
                    logger.Log(String.Format("Error occured while reading calendar for '{0}'. Skipping. \nError: {1}", vc.FormattedName, exc.Message), EventLogEntryType.Error, false);
                }
            }

            // Process any remaining items
            CreateAndEnqueueWorkItem(data, logger, enqueue);

            // The placeholders are not in argument order: {0} is the event total, {2} the success
            // count, {3} the failure count and {1} the newline.
            sb.AppendFormat("Collected {0} events in total for {2} non-excluded accounts. {3} accounts failed.{1}", totalEventsCount, Environment.NewLine, successCount, errorCount);

            
        }

        /// <summary>
        /// Example: with _weeksAhead 4, the requested window runs from one day before now to 28
        /// days after now. A non-null calendar then goes through CalendarFilter before it is
        /// returned.
        /// </summary>
        private static Calendar CollectCalendarData( vCard vc, SyncSettings settings, ProviderBase provider, Statics.ILogger logger)
        {

            Calendar cal = provider.GetCalendar(vc, DateTime.Now.AddDays(-1), DateTime.Now.AddDays(settings._weeksAhead * 7));

            if (cal == null)
            {
                return null;
            }

            ProcessCalendarRemoveAndReplace(cal, settings);

            return cal;
        }
    
        /// <summary>
        /// Ignores an empty list. Creation and queueing errors are logged and then rethrown to the
        /// caller.
        /// </summary>
        private static void CreateAndEnqueueWorkItem( List<Tuple<vCard, Calendar>> data, Statics.ILogger logger, EnqueueWorkItemDelegate enqueue)
        {
            if (data.Count == 0)
            {
                return;
            }

            WorkItem item;
            try
            {
                item = new FullCalendarSyncWorkItem(data);
            }
            catch (Exception exc)
            {
                logger.Log(string.Format("Error creating work item. ({0})", exc.Message), EventLogEntryType.Error, false);
                throw;
            }

            try
            {
                enqueue(item);
            }
            catch (Exception exc)
            {
                logger.Log(string.Format("Error queueing work item. ({0})", exc.Message), EventLogEntryType.Error, false);
                throw;
            }
        }


        private static void ProcessCalendarRemoveAndReplace(Calendar cal, SyncSettings settings)
        {
            new CalendarFilter(settings).ProcessCalendarRemoveAndReplace(cal);
        }

        private static int RemoveExcludedvCards(vCards AllvCards, SyncSettings settings)
        {
            return new CalendarFilter(settings).RemoveExcludedvCards(AllvCards);
        }

        #region Timer

        /// <summary>
        /// Change(interval, interval) moves the next tick to interval ms from now and keeps the
        /// same period afterwards.
        /// </summary>
        private void UpdateTimer(int timerInterval)
        {
            if (this._mainTimer != null)
            {
                this._logger.LogDebug(string.Format("tmr.Change({0},) called, next invocation is at {1}", timerInterval, DateTime.Now.AddMilliseconds(timerInterval).ToLongTimeString()));
                this._mainTimer.Change(timerInterval, timerInterval);
            }
            else
            {
                this._logger.LogError("Timer is null, should never happen...");
            }
        }

        #endregion


        /// <summary>
        /// Send errors are logged and swallowed, so calendar collection goes on even if contacts
        /// could not be sent.
        /// </summary>
        private void SendContactData(vCards AllvCards, SyncSettings settings, Statics.ILogger logger)
        {
            logger.Log("About to send contacts", EventLogEntryType.Information, true);
            try
            {
                ICalendarService calendarService = this._calendarServiceFactory.Create(settings, this._logger);
                calendarService.SendContacts(AllvCards);
            }
            catch (Exception exc)
            {
                logger.Log(String.Format("Error sending vCard data (WebService). {0}", exc.Message), EventLogEntryType.Error, false);
            }
        }

        /// <summary>
        /// WorkLoop always passes a WorkLoopState with a non-null item, so SendCalData runs, and
        /// its finally block balances the increment made before the callback was queued.
        /// </summary>
        private void SendCalDataDelegate(object Item)
        {
            var state = Item as WorkLoopState;
            if (state == null)
            {
                return;
            }

            if (state.Item != null)
            {
                SendCalData(state.Item, state.State.Settings, this._logger);
            }
        }

        /// <summary>
        /// Dispatches on the concrete work-item type; any other type is dropped without sending.
        /// Example of the retry rule: starting from Retries 0, failures re-queue the item at 1, 2
        /// and 3, and the fourth failure, seeing 3, only logs.
        /// </summary>
        private void SendCalData( WorkItem item, SyncSettings settings, Statics.ILogger logger)
        {

            Console.WriteLine("Trying to send data...");

            try
            {
                ICalendarService calendarService = this._calendarServiceFactory.Create(settings, logger);
                if (item is FullCalendarSyncWorkItem)
                {
                    calendarService.SendCalData(((FullCalendarSyncWorkItem)item).Data);
                }
                else if (item is Exchange2010ChangesWorkItem)
                {
                    calendarService.SendCalDataChanges(((Exchange2010ChangesWorkItem)item).Data);
                }
            }
            catch (Exception exc)
            {
                if (item.Retries > 2)
                {
                    logger.LogError(String.Format("Sending calendar elements to server failed after {0} attempts. Exception: {1}", item.Retries, exc.Message));
                }
                else
                {
                    item.Retries++;
                    logger.Log(String.Format("Sending calendar elements failed, re-queuing. Exception: {0}", exc.Message), EventLogEntryType.Warning, true);
                    // The item is re-queued before the finally block decrements the counter, so
                    // WorkLoop always sees either the running sender or the queued item and keeps
                    // going.
                    this.Enqueue(item);
                }
            }
            finally
            {
                DecrementWorkerThreads();
            }
        }

        #endregion

        #endregion

        private static TimeSpan CalculateElapsedTime(DateTime beforeStart)
        {
            return DateTime.Now.Subtract(beforeStart);
        }

        #region Subscriptions

        public void Subscriptions(IAuditing audit)
        {
        }

        /// <summary>
        /// The list is emptied even when UnSubscribe throws; the error is only logged.
        /// </summary>
        private static void ClearSubscriptions(URISubscriptions<SubscriptionUri> subscriptionList, SyncSettings settings, IProviderFactory providerFactory, Statics.ILogger logger)
        {
            try
            {
                UnSubscribe(subscriptionList, settings, providerFactory);
            }
            catch (Exception exc)
            {
                logger.Log(string.Format("Error unsubscribing. {0}", exc.Message), EventLogEntryType.Error, false);
            }
            subscriptionList.Clear();
        }

        private static void Subscriptions(URISubscriptions<SubscriptionUri> subscriptionList, SyncSettings settings, IProviderFactory providerFactory, IAuditing audit)
        {
            new SubscriptionsManager(settings, providerFactory, null, subscriptionList).Subscriptions(audit);
        }

        /// <summary>
        /// Builds a SubscriptionsManager over the shared list for each call, so renewals act on the
        /// current entries.
        /// </summary>
        private static void RenewSubscriptionLifeTime(URISubscriptions<SubscriptionUri> subscriptionList, SyncSettings settings, IProviderFactory providerFactory, int delayInMs, Statics.ILogger logger )
        {
            new SubscriptionsManager(settings, providerFactory, logger, subscriptionList).RenewSubscriptionLifeTime(delayInMs);
        }

        /// <summary>
        /// Passes no logger, and any exception propagates. StopSync calls this without a catch,
        /// while ClearSubscriptions wraps it.
        /// </summary>
        private static void UnSubscribe(URISubscriptions<SubscriptionUri> subscriptionList, SyncSettings settings, IProviderFactory providerFactory)
        {
            new SubscriptionsManager(settings, providerFactory, null, subscriptionList).UnSubscribe();
        }

        #endregion
    }
}
