/*
 * Copies the contacts read from a graph service, with their calendars, into a catalog connector
 * and returns the resulting calendar subscriptions as the new sync state. A full sync compares the
 * fetched contacts with the contacts of the subscriptions in the incoming state. It resends known
 * contacts, cancels subscriptions of contacts that are gone, and pulls calendar changes for the
 * remaining subscriptions. For new contacts it sends the full calendar and then subscribes them.
 * Per-contact work runs through the dispatcher and is awaited before the state is built, while
 * AbortSync raises a flag that CheckStopSync polls between steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Zaldatec.Catalog.HelperClasses;
using Asyncs = Zaldatec.Catalog.HelperClasses.Asyncs;
using Zaldatec.Catalog.Providers;
using Zaldatec.Catalog.Providers.Exchange2010WebServices;
using Zaldatec.Catalog.Providers.Model;
using Zaldatec.Catalog.Settings;
using static Zaldatec.Catalog.Statics;
using Zaldatec.Catalog.SyncService.SyncWorkers.CatalogConnectors;
using Zaldatec.Catalog.SyncService.SyncWorkers.DataSources;
using Zaldatec.Catalog.SyncService.SyncWorkers.Exchange.DataSources;
using Zaldatec.Catalog.SyncService.SyncWorkers.Extensions;

namespace Zaldatec.Catalog.SyncService.SyncWorkers.Exchange
{

    public class AzureAdSyncWorker
    {
        private readonly ILogger _logger;

        private readonly IGraphService _graphService;
        private readonly SyncSettings _syncSettings;

        private readonly IDispatcher _dispatcher;

        private readonly ICatalogConnector<vCard, CalendarItemType> _catalogConnector;
        private readonly ICalendarChangesSource<vCard, CalendarItemType> _calendarSource;

        /// <summary>
        /// Written by AbortSync and read inside dispatched work on other threads, so it is
        /// volatile. FullSync clears it at the start of each run.
        /// </summary>
        private volatile bool _abortSync;

        public AzureAdSyncWorker(IGraphService graphService, IDispatcher dispatcher,
            ICatalogConnector<vCard, CalendarItemType> catalogConnector,
            ICalendarChangesSource<vCard, CalendarItemType> calendarSource,
            SyncSettings syncSettings,
            ILogger logger)
        {
            _syncSettings = syncSettings;
            _logger = logger;

            _graphService = graphService;

            _dispatcher = dispatcher;
            _catalogConnector = catalogConnector;
            _calendarSource = calendarSource;
        }

        /// <summary>
        /// Returns the new state on success, or null when the run is aborted or fails. A state of
        /// another type arrives as null and is treated as having no subscriptions.
        /// </summary>
        public ISyncState FullSync(ISyncState state)
        {
            _abortSync = false;
            try
            {
                _logger.LogInfo("Starting full synchronization...", true);
                return DoFullSync(state as AzureAdSyncState)
                    .ContinueWith(r =>
                    {
                        _logger.LogSuccess("Full synchronization completed successfully");
                    })
                    .Execute();
            }
            catch (SyncAbortException)
            {
                _logger.LogInfo("Full synchronization aborted", true);
            }
            catch (Exception error) {
                _logger.LogError("Error during full sync", error);
            }

            return null;
        }

        private Asyncs.IAsyncTask<AzureAdSyncState> DoFullSync(AzureAdSyncState state)
        {
            return Asyncs.AsyncTaskFactory.Create(() =>
            {
                // With no state the list is empty, so every fetched contact counts as new.
                var subs = new List<ISubscription<vCard>>(state?.Subscriptions ?? Enumerable.Empty<ISubscription<vCard>>());
                var allContacts = new List<vCard>(
                    _graphService.GetAllContactsAsync().Result.Select(x => x.ToVCard()));
                var knownContacts = new List<vCard>(subs.Select(x => x.Contact));

                // Contacts match by UniqueIdentifier only. Example: fetched A, B, C against known
                // B, D gives new {A, C}, removed {D} and resent {B}.
                var newContacts = new List<vCard>(allContacts.Where(c => (knownContacts.Find(kc => Equals(kc.UniqueIdentifier, c.UniqueIdentifier))) == null));
                var removedContacts = new List<vCard>(knownContacts.Where(kc => (allContacts.Find(c => Equals(kc.UniqueIdentifier, c.UniqueIdentifier))) == null));
                var contactsForSync = new List<vCard>(allContacts.Where(c => (knownContacts.Find(kc => Equals(kc.UniqueIdentifier, c.UniqueIdentifier))) != null));

                _dispatcher.Dispatch(() => _catalogConnector.SendContactsAsync(contactsForSync).Execute());

                // removedContacts holds the very vCard objects taken from the subscriptions, so
                // Contains finds their subscriptions.
                foreach (var s in new List<ISubscription<vCard>>(subs.Where(x => removedContacts.Contains(x.Contact))))
                {
                    _dispatcher.Dispatch(() => _calendarSource.CancelSubscription(s));
                }

                // Removed after the cancellations are queued, so only surviving subscriptions get
                // their changes pulled and reach the new state.
                subs.RemoveAll(x => removedContacts.Contains(x.Contact));

                ProcessSubscriptions(subs);
                var subList = ProcessNewContacts(newContacts);

                // Waits for every dispatched task and checks for an abort every 30 seconds.
                // Because checkThread is false, an abort throws SyncAbortException here, and
                // FullSync catches it.
                while (!_dispatcher.WaitAll(TimeSpan.FromSeconds(30)))
                {
                    CheckStopSync(false);
                }

                // A new contact whose calendar step failed gets no subscription, so the next run
                // treats it as new again.
                return new AzureAdSyncState(subs.Concat(subList.GetSubscriptions()));
            });
        }

        public ISyncState CalendarSync(ISyncState state)
        {
            return null;
        }

        /// <summary>
        /// Runs only the subscription step of a full sync: it pulls and sends changes for each
        /// subscription, waits for the dispatcher and returns the same subscriptions.
        /// </summary>
        private Asyncs.IAsyncTask<AzureAdSyncState> DoCalendarSync(AzureAdSyncState state)
        {
            return Asyncs.AsyncTaskFactory.Create(() =>
            {
                var subs = new List<ISubscription<vCard>>((state == null ? Enumerable.Empty<ISubscription<vCard>>() : state.Subscriptions));
                ProcessSubscriptions(subs);

                while (!_dispatcher.WaitAll(TimeSpan.FromSeconds(30)))
                {
                    CheckStopSync(false);
                }

                return new AzureAdSyncState(subs);
            });
        }

        private void ProcessSubscriptions(IEnumerable<ISubscription<vCard>> subscriptions)
        {
            if (!subscriptions.Any())
            {
                return;
            }

            foreach (var s in subscriptions)
            {
                // Each subscription is its own dispatched task. A SyncException ends only that
                // subscription's work for this run and is not logged.
                _dispatcher.Dispatch(() =>
                {
                    try
                    {
                        var changes = _calendarSource.GetCalendarChanges(s);
                        CheckStopSync();
                        SendCalendarChanges(s.Contact, changes);
                    }
                    catch (SyncException) { }
                });
            }
        }

        /// <summary>
        /// The result list fills in as dispatched tasks finish, so it is complete only after the
        /// dispatcher's WaitAll.
        /// </summary>
        private SubscriptionListSynced ProcessNewContacts(IEnumerable<vCard> contacts)
        {
            var subs = new SubscriptionListSynced();

            if (!contacts.Any())
            {
                return subs;
            }

            _catalogConnector.SendContactsAsync(contacts)
                .ContinueWith(result =>
                {
                    CheckStopSync();
                })
                .ContinueWith(result =>
                {
                    if (!result)
                    {
                        return;
                    }

                    foreach (var c in contacts)
                    {
                        _dispatcher.Dispatch(() =>
                        {
                            try
                            {
                                var calendar = _calendarSource.GetCalendar(c);
                                CheckStopSync();
                                _catalogConnector.SendCalendarData(c, calendar);
                                CheckStopSync();
                                // The subscription is created only after the calendar was sent, so
                                // an earlier failure leaves the contact without one.
                                subs.AddSubscription(_calendarSource.CreateSubscription(c));
                            }
                            catch (SyncException e)
                            {
                                _logger.LogError(e.Message);
                                _logger.LogDebug(e.ToString());
                            }
                        });
                    }

                })
                .Execute();

            return subs;
        }

        private void SendCalendarChanges(vCard contact, ICalendarChangesDataContainer<CalendarItemType> changes)
        {
            if (changes.Count == 0)
            {
                return;
            }

            Func<bool> isRecurringItems = () => changes
                .GetCreatedItems(new NoConverter())
                .Concat(changes.GetChangedItems(new NoConverter()))
                .Concat(changes.GetDeletedItems(new NoConverter()))
                .Any(i => i.CalendarItemType1 == CalendarItemTypeType.RecurringMaster);

            // If any created, changed or deleted item is a recurring master, the whole calendar is
            // fetched again and sent instead of the changes. An empty calendar is not sent.
            if (isRecurringItems())
            {
                var cal = _calendarSource.GetCalendar(contact);
                CheckStopSync();
                if (cal.Count > 0)
                {
                    _catalogConnector.SendCalendarData(contact, cal);
                }
            }
            else
            {
                _catalogConnector.SendCalendarDataChanges(contact, changes);
            }

        }

        /// <summary>
        /// Does nothing until AbortSync has been called. With checkThread true on a thread-pool
        /// thread it aborts the current thread. In any other case it throws SyncAbortException.
        /// </summary>
        private void CheckStopSync(Boolean checkThread = true)
        {
            if (!_abortSync)
            {
                return;
            }

            if (checkThread && Thread.CurrentThread.IsThreadPoolThread)
            {
                Thread.CurrentThread.Abort();
            }
            else
            {
                throw new SyncAbortException();
            }
        }

        public void AbortSync()
        {
            _logger.LogInfo("Aborting synchronization...", true);
            _abortSync = true;
        }

        /// <summary>
        /// Collects subscriptions added at the same time by dispatched tasks, with adds serialized
        /// by syncLock. GetSubscriptions copies the list without the lock and is read after
        /// WaitAll.
        /// </summary>
        class SubscriptionListSynced
        {
            public void AddSubscription(ISubscription<vCard> s)
            {
                lock (syncLock)
                {
                    newSubscriptions.Add(s);
                }
            }

            // ReSharper disable once InconsistentlySynchronizedField
            public List<ISubscription<vCard>> GetSubscriptions() => new List<ISubscription<vCard>>(newSubscriptions);

            private readonly List<ISubscription<vCard>> newSubscriptions = new List<ISubscription<vCard>>();
            private readonly object syncLock = new object();
        }

        /// <summary>
        /// Lets FullSync log an abort apart from other errors.
        /// </summary>
        class SyncAbortException : Exception { }
    }
}
