/*
 * Runs one profile's syncs on a Quartz scheduler. Each WorkerExQuartz registers a single
 * CalendarSyncJob in a group named by its own id, fired by one-shot triggers. A full sync fires
 * right away and, unless the profile syncs contacts only, a calendar sync fires after one timer
 * interval. After every run, CalendarSyncJobListener reloads settings and moves the full sync
 * trigger to a daily schedule when ContactSyncTime changed. It also pushes the calendar trigger
 * one interval ahead, which keeps calendar syncs repeating. The job and listener share the
 * WorkerState placed in the job data map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zaldatec.Catalog.Config;
using Zaldatec.Catalog.Providers;
using Zaldatec.Catalog.Settings;
using Zaldatec.Catalog.SyncService.CatalogConnectors.RestApi;
using Zaldatec.Catalog.SyncService.SyncWorkers;
using Quartz;
using Quartz.Impl;
using Quartz.Impl.Matchers;

using Statics = Zaldatec.Catalog.Statics;


namespace Zaldatec.Catalog.SyncLib.Workers
{
    /// <summary>
    /// The attribute applies per job key, and both triggers fire this one job, so a full and a
    /// calendar sync of one worker never overlap; a trigger due meanwhile waits.
    /// </summary>
    [DisallowConcurrentExecution]
    class CalendarSyncJob : IJob
    {
        public async Task Execute(IJobExecutionContext context)
        {
            // The merged map combines the job data (state, worker, log) with the firing trigger's
            // isFullSynk flag.
            JobDataMap dataMap = context.MergedJobDataMap;
            var state = dataMap.Get("State") as WorkerState;

            if (state == null)
            {
                throw new ArgumentException("Invalid worker state");
            }

            var worker = dataMap.Get("Worker") as ISyncWorker;

            if (worker == null)
            {
                throw new ArgumentException("Invalid Sync Worker");
            }

            var logger = dataMap.Get("Log") as Statics.ILogger;

            bool isFullSynk = dataMap.GetBooleanValue("isFullSynk");

            if (isFullSynk)
            {
                logger?.LogInfo(">>> Starting full sync", true);
                // Either sync takes the stored SyncState, and its result replaces it for the next
                // run.
                state.SyncState = worker.FullSync(state.SyncState);
            }
            else
            {
                logger?.LogInfo(">>> Starting scheduled sync", true);
                state.SyncState = worker.CalendarSync(state.SyncState);
            }
        }
    }

    class CalendarSyncJobListener : IJobListener
    {
        private readonly string _workerId;
        /// <summary>
        /// Starts at MinValue, so the first completed job normally converts the full sync trigger
        /// to its daily cron schedule.
        /// </summary>
        private DateTime _contactSyncTime = DateTime.MinValue;

        public CalendarSyncJobListener(string workerId)
        {
            _workerId = workerId;
        }

        public async Task JobToBeExecuted(IJobExecutionContext context, CancellationToken cancellationToken)
        {
        }

        public async Task JobExecutionVetoed(IJobExecutionContext context, CancellationToken cancellationToken)
        {
        }

        public async Task JobWasExecuted(IJobExecutionContext context, JobExecutionException jobException, CancellationToken cancellationToken)
        {
            var state = context.MergedJobDataMap.Get("State") as WorkerState;
            if (state == null)
            {
                throw new ArgumentException("Invalid worker state");
            }

            if (jobException != null)
            {
                (context.MergedJobDataMap.Get("Log") as Statics.ILogger)?.LogError("Error during job execution.", jobException);
            }

            // Settings are reloaded after every job run, failed ones included, before any
            // rescheduling.
            state.Settings.Load();

            if (context.Scheduler.IsShutdown)
            {
                return;
            }

            // Example: with ContactSyncTime at 02:30, the full sync trigger keeps its key and gets
            // a daily 02:30 cron schedule, replacing the original run-now trigger.
            if (_contactSyncTime != state.Settings.ContactSyncTime)
            {
                _contactSyncTime = state.Settings.ContactSyncTime;
                ITrigger trigger = await context.Scheduler.GetTrigger(new TriggerKey("FullSyncTrigger", _workerId));
                ITrigger newtrigger = trigger.GetTriggerBuilder().WithSchedule(CronScheduleBuilder.DailyAtHourAndMinute(_contactSyncTime.Hour, _contactSyncTime.Minute)).Build();
                await context.Scheduler.RescheduleJob(trigger.Key, newtrigger);
            }

            if (!state.Settings.SyncContactsOnly)
            {
                ITrigger calendarTrigger = await context.Scheduler.GetTrigger(new TriggerKey("CalSyncTrigger", _workerId));
                // With 300000 ms, a job finishing at 10:00:00 brings the next calendar sync at
                // 10:05:00; this also runs after full syncs, delaying a pending calendar sync.
                ITrigger newcalendarTrigger = calendarTrigger.GetTriggerBuilder().StartAt(DateBuilder.FutureDate(state.Settings._timerInterval, IntervalUnit.Millisecond)).Build();
                await context.Scheduler.RescheduleJob(calendarTrigger.Key, newcalendarTrigger);
            }
        }


        /// <summary>
        /// StopWorker removes the listener by this same string, so the two must stay identical.
        /// </summary>
        public string Name => "JobListener" + _workerId;
    }

    public class WorkerExQuartz : IWorker
    {
        private readonly Statics.ILogger _logger;
        private readonly SyncSettings _settings;
        /// <summary>
        /// Created once in the constructor and reused for every run and across stop and start.
        /// </summary>
        private readonly ISyncWorker _syncWorker;
        private readonly ISchedulerFactory _schedFact;
        private readonly string _workerId;
        private volatile WorkerState _workerState;

        public WorkerExQuartz(SyncSettings settings, ISyncWorkerFactory syncWorkerFactory, Statics.ILogger logger)
        {
            _settings = settings ?? throw new ArgumentNullException("settings");
            _logger = logger ?? throw new ArgumentNullException("logger");
            // A null factory and a factory whose Create returns null both raise
            // ArgumentNullException for syncWorkerFactory.
            _syncWorker = syncWorkerFactory?.Create() ?? throw new ArgumentNullException("syncWorkerFactory");
            // The id, formatted as 32 hex digits, names the job group, the trigger group and the
            // listener, so workers on one scheduler stay apart.
            _workerId = Guid.NewGuid().ToString("N");
            _schedFact = new StdSchedulerFactory();
        }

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

        private void StartWorker()
        {
            // A fresh state on each start means the first run after a restart gets a null
            // SyncState.
            _workerState = new WorkerState
            {
                Settings = _settings
            };

            // The Quartz API is asynchronous while IWorker is not, so calls block through Result
            // and Wait.
            IScheduler sched = _schedFact.GetScheduler().Result;
            if (!sched.IsStarted)
            {
                sched.Start().Wait();
            }
            
            
            IJobDetail job = JobBuilder.Create<CalendarSyncJob>()
                .WithIdentity("BaseJob", _workerId)
                .Build();
            job.JobDataMap.Put("State", _workerState);
            job.JobDataMap.Put("Worker", _syncWorker);
            job.JobDataMap.Put("Log", _logger);
            
            HashSet<ITrigger> trigs = new HashSet<ITrigger>();
            
            ITrigger trigg = TriggerBuilder.Create()
                .WithIdentity("FullSyncTrigger", _workerId)
                .UsingJobData("isFullSynk", true)
                .StartNow().Build();

            trigs.Add(trigg);

            if (!_workerState.Settings.SyncContactsOnly)
            {
                ITrigger triggCal = TriggerBuilder.Create()
                    .WithIdentity("CalSyncTrigger", _workerId)
                    .UsingJobData("isFullSynk", false)
                    .StartAt(DateBuilder.FutureDate(_settings._timerInterval, IntervalUnit.Millisecond))
                    .Build();
                trigs.Add(triggCal);
            }
            sched.ListenerManager.AddJobListener(new CalendarSyncJobListener(_workerId), GroupMatcher<JobKey>.GroupEquals(_workerId));
            sched.ScheduleJob(job, trigs,true).Wait();
        }

        private void StopWorker()
        {
            // The in-flight sync is asked to abort before its job is removed.
            _syncWorker?.AbortSync();

            IScheduler sched = _schedFact.GetScheduler().Result;
            sched.ListenerManager.RemoveJobListener("JobListener" + _workerId);
            sched.DeleteJobs(sched.GetJobKeys(GroupMatcher<JobKey>.GroupEquals(_workerId)).Result.ToArray()).Wait();
            // The scheduler can hold other groups' jobs, so it shuts down only when no job remains
            // in any group; false means running jobs are not awaited.
            if (sched.GetJobKeys(GroupMatcher<JobKey>.AnyGroup()).Result.Count == 0)
            {
                sched.Shutdown(false).Wait();
            }
        }
    }

    /// <summary>
    /// Carries the profile settings and the sync state handed from one sync to the next.
    /// </summary>
    public class WorkerState
    {
        public SyncSettings Settings { get; set; }
        public ISyncState SyncState { get; set; }
    }
}
