/*
 * Runs one synchronization pass from Exchange contact and calendar sources to a catalog connector.
 * It reads the previous subscription list from the incoming state and returns a new state made of
 * the kept subscriptions plus any created ones. FullSync compares current contacts with subscribed
 * ones by UniqueIdentifier: it cancels subscriptions of removed contacts, pushes changes for kept
 * ones and subscribes new ones. CalendarSync only pushes changes for existing subscriptions.
 * Per-contact work goes through the dispatcher, and each pass polls WaitAll in 30-second steps.
 * AbortSync sets a flag that CheckStopSync tests between steps, and also aborts the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zaldatec.Catalog.HelperClasses.Asyncs;
using Zaldatec.Catalog.Providers.Exchange2010WebServices;
using Zaldatec.Catalog.Settings;
using static Zaldatec.Catalog.Statics;
using Zaldatec.Catalog.SyncService.SyncWorkers.CatalogConnectors;
using Zaldatec.Catalog.SyncService.SyncWorkers.DataSources;

namespace Zaldatec.Catalog.SyncService.SyncWorkers.Exchange
{
    public class Exchange2010SyncWorker : ISyncWorker
    {
        private readonly IContactSource<vCard> contactSource;
        private readonly ICalendarChangesSource<vCard, CalendarItemType> calendarSource;
        private readonly ICatalogConnector<vCard, CalendarItemType> catalogConnector;
        private readonly IDispatcher dispatcher;

        /// <summary>
        /// Marked volatile because AbortSync writes it on one thread while dispatched work on other
        /// threads reads it through CheckStopSync.
        /// </summary>
        private volatile bool abortSync;

        private readonly ILogger logger;

        private readonly SyncSettings settings;
        public Exchange2010SyncWorker(IContactSource<vCard> contactSource, ICalendarChangesSource<vCard, CalendarItemType> calendarSource, ICatalogConnector<vCard, CalendarItemType> catalogConnector, IDispatcher dispatcher, ILogger logger, SyncSettings settings)
        {
            this.contactSource = contactSource;
            this.calendarSource = calendarSource;
            this.catalogConnector = catalogConnector;
            this.logger = logger;
            this.dispatcher = dispatcher;
            this.settings = settings;
        }

        /// <summary>
        /// Uses a MultiThreadingDispatcher, so per-contact work runs concurrently and shares the
        /// abort flag and the subscription lists.
        /// </summary>
        public Exchange2010SyncWorker(IContactSource<vCard> contactSource, ICalendarChangesSource<vCard, CalendarItemType> calendarSource, ICatalogConnector<vCard, CalendarItemType> catalogConnector, ILogger logger, SyncSettings settings) : 
            this(contactSource, calendarSource, catalogConnector, new MultiThreadingDispatcher(logger), logger, settings)
        {
        }

        /// <summary>
        /// A state whose subscription list is non-null but empty switches to a full sync. A null
        /// state, or one of another type, runs a calendar pass over zero subscriptions. Only
        /// SyncAbortException is caught here; other exceptions reach the caller, whereas FullSync
        /// logs them.
        /// </summary>
        public ISyncState CalendarSync(ISyncState state)
        {
            // Clears a flag left by an earlier abort, so that abort does not stop this new run.
            abortSync = false;
            var syncState = state as Exchange2010SyncState;
            if (syncState != null && syncState.Subscriptions != null && !syncState.Subscriptions.Any())
            {
                logger.LogInfo("Starting FullSync (No Subscriptions in state object)");
                return FullSync(state);
            }

            try
            {
                logger.LogInfo("Starting calendar synchronization...");
                return DoCalendarSync(state as Exchange2010SyncState)
                    .ContinueWith(r => logger.LogSuccess("Calendar synchronization completed successfully"))
                    .Execute();
            }
            catch (SyncAbortException)
            {
                logger.LogInfo("Calendar synchronization aborted");
                // Returning null on abort gives the caller no new state to keep.
                return null;
            }
        }

        /// <summary>
        /// Returns null both on abort and on any other exception, so only a completed pass yields a
        /// new state.
        /// </summary>
        public ISyncState FullSync(ISyncState state)
        {
            abortSync = false;
            try
            {
                logger.LogInfo("Starting full synchronization...");
                return DoFullSync(state as Exchange2010SyncState)
                    .ContinueWith(r => logger.LogSuccess("Full synchronization completed successfully"))
                    .Execute();
            }
            catch (SyncAbortException)
            {
                logger.LogInfo("Full synchronization aborted");
            }
            catch (Exception e)
            {
                logger.LogError("Error during full sync", e);
            }

            return null;
        }

        public void AbortSync()
        {
            logger.LogInfo("Aborting synchronization...");
            abortSync = true;
            // Setting the flag first lets CheckStopSync in still-running work see the abort as
            // well.
            dispatcher.Abort();
        }

        private IAsyncTask<Exchange2010SyncState> DoCalendarSync(Exchange2010SyncState state)
        {
            return AsyncTaskFactory.Create(() =>
            {
                // Copies the old list so the returned state never shares a list with the incoming
                // one.
                var subscriptions =
                    new List<ISubscription<vCard>>(state == null
                        ? new ISubscription<vCard>[0]
                        : state.Subscriptions);

                ProcessSubscriptions(subscriptions);

                // Ensure all subscriptions processed
                while (!dispatcher.WaitAll(TimeSpan.FromSeconds(30)))
                    CheckStopSync(false);

                return new Exchange2010SyncState(subscriptions);
            });
        }

        private IAsyncTask<Exchange2010SyncState> DoFullSync(Exchange2010SyncState state)
        {
            return AsyncTaskFactory.Create(() =>
            {
                var subscriptions =
                    new List<ISubscription<vCard>>(state == null
                        ? new ISubscription<vCard>[0]
                        : state.Subscriptions);
                // The three lists split contacts by UniqueIdentifier. With old subscriptions for A
                // and B and a source returning B and C, the results are fresh = C, removed = A and
                // contactsForSync = B.
                var contacts = new List<vCard>(contactSource.GetAllContacts());

                var knownContacts = new List<vCard>(subscriptions.Select(x => x.Contact));
                var freshContacts = new List<vCard>(contacts.Where(c => knownContacts.Find(
                    kc => Equals(kc.UniqueIdentifier, c.UniqueIdentifier)) == null));
                // Holds the contact objects taken from the subscriptions, so the Contains checks
                // below match those same instances.
                var removedContacts = new List<vCard>(knownContacts.Where(kc => contacts.Find(
                    c => Equals(kc.UniqueIdentifier, c.UniqueIdentifier)) == null));
                var contactsForSync = new List<vCard>(contacts.Where(c => knownContacts.Find(
                    kc => Equals(kc.UniqueIdentifier, c.UniqueIdentifier)) != null));

                var newSubscriptions = new SubscriptionListSynced();

                // In contacts-only mode, all contacts are sent and no subscription is cancelled,
                // updated or created. The returned state then carries the old subscriptions
                // unchanged.
                if (settings.SyncContactsOnly)
                {
                    dispatcher.Dispatch(() => catalogConnector.SendContactsAsync(contacts).Execute());
                }
                else
                {
                    // Notify catalog of any updates to contacts
                    dispatcher.Dispatch(() => catalogConnector.SendContactsAsync(contactsForSync).Execute());

                    // Remove subscriptions for deleted contacts
                    foreach (var s in new List<ISubscription<vCard>>(
                        subscriptions.Where(x => removedContacts.Contains(x.Contact))))
                    {
                        // Each loop iteration has its own foreach variable, so each queued lambda
                        // cancels its own subscription.
                        dispatcher.Dispatch(() => calendarSource.CancelSubscription(s));
                    }

                    // Dropped from the local list so removed contacts get no change processing and
                    // are left out of the returned state.
                    subscriptions.RemoveAll(x => removedContacts.Contains(x.Contact));

                    // Update calendar events of previously known contacts
                    ProcessSubscriptions(subscriptions);

                    // Subscribe to new contacts
                    newSubscriptions = ProcessNewContacts(freshContacts);
                }


                // Ensure all subscriptions processed
                while (!dispatcher.WaitAll(TimeSpan.FromSeconds(30)))
                    CheckStopSync(false);

                // Reads the new subscriptions only after the wait loop ends, because dispatched
                // work adds to that list.
                return new Exchange2010SyncState(subscriptions.Concat(newSubscriptions.GetSubscriptions()));
            });
        }

        /// <summary>
        /// Queues one task per subscription: fetch its calendar changes, check for abort, then send
        /// them. A SyncException is logged inside its task, so one failing contact does not stop
        /// the others.
        /// </summary>
        private void ProcessSubscriptions(IEnumerable<ISubscription<vCard>> subscriptions)
        {
            var s = subscriptions as ISubscription<vCard>[] ?? subscriptions.ToArray();
            logger.LogDebug($"{nameof(Exchange2010SyncWorker)} => subscriptions:{s.Count()}");
            if (!s.Any())
                return;

            foreach (var subscription in s)
                dispatcher.Dispatch(() =>
                {
                    try
                    {
                        var changes = calendarSource.GetCalendarChanges(subscription);
                        // On a thread-pool thread an abort ends the thread here, before anything
                        // is sent for this contact.
                        CheckStopSync();
                        SendCalendarChanges(subscription.Contact, changes);
                    }
                    catch (SyncException e)
                    {
                        logger.LogError(e.Message);
                        logger.LogDebug(e.ToString());
                    }
                });
        }

        /// <summary>
        /// Sends the new contacts first, then queues per-contact work: fetch the full calendar,
        /// send it and create a subscription. It returns the list at once; queued work fills it
        /// later, which is why the list is locked.
        /// </summary>
        private SubscriptionListSynced ProcessNewContacts(IEnumerable<vCard> contacts)
        {
            var subs = new SubscriptionListSynced();
            // With no new contacts, the connector is never called and the list stays empty.
            if (!contacts.Any())
                return subs;

            catalogConnector.SendContactsAsync(contacts)
                .ContinueWith(result =>
                {
                    CheckStopSync();
                })
                .ContinueWith(r => {
                    // When the chained result is false, no calendar work is queued and no new
                    // contact gets a subscription.
                    if (!r)
                        return;

                    foreach (var c in contacts)
                    {
                        dispatcher.Dispatch(() =>
                        {
                            try
                            {
                                var cal = calendarSource.GetCalendar(c);
                                CheckStopSync();
                                catalogConnector.SendCalendarData(c, cal);
                                CheckStopSync();
                                // The subscription is created only after the calendar was sent. If
                                // a SyncException occurs first, the contact stays unknown and
                                // counts as fresh again on the next full sync.
                                subs.AddSubscription(calendarSource.CreateSubscription(c));
                            }
                            catch (SyncException e)
                            {
                                logger.LogError(e.Message);
                                logger.LogDebug(e.ToString());
                            }
                        });
                    }
                })
                .Execute();

            return subs;
        }

        /// <summary>
        /// Sends nothing for an empty change set. If any created, changed or deleted item is a
        /// recurring master, it resends the whole calendar instead of the change set.
        /// </summary>
        private void SendCalendarChanges(vCard contact, ICalendarChangesDataContainer<CalendarItemType> changes)
        {
            if (changes.Count == 0)
                return;

            if (changes.GetCreatedItems(new DataSources.NoConverter())
                .Concat(changes.GetChangedItems(new DataSources.NoConverter()))
                .Concat(changes.GetDeletedItems(new DataSources.NoConverter()))
                .Any(i => i.CalendarItemType1 == CalendarItemTypeType.RecurringMaster))
            {
                // recurring masters cannot be sent as changesets, so get all calendar data and send it fully
                var actualCalendar = calendarSource.GetCalendar(contact);
                CheckStopSync();
                // An empty full calendar is not sent.
                if (actualCalendar.Count > 0)
                    catalogConnector.SendCalendarData(contact, actualCalendar);
            }
            else
            {
                // no recurring master events in the set, send changesets
                catalogConnector.SendCalendarDataChanges(contact, changes);
            }
        }

        /// <summary>
        /// Does nothing unless an abort was requested. The default checkThread = true is used
        /// inside dispatched work; false is used on the waiting thread so the abort surfaces as an
        /// exception.
        /// </summary>
        private void CheckStopSync(bool checkThread = true)
        {
            if (!abortSync)
                return;

            // Thread.Abort applies only to thread-pool threads; any other thread gets
            // SyncAbortException.
            if (checkThread && System.Threading.Thread.CurrentThread.IsThreadPoolThread)
                System.Threading.Thread.CurrentThread.Abort();
            else
                throw new SyncAbortException();
        }

        /// <summary>
        /// Collects subscriptions created by concurrent dispatched tasks. Adding takes the lock,
        /// but reading copies without it, so GetSubscriptions is meant for after the adders have
        /// finished.
        /// </summary>
        private class SubscriptionListSynced
        {
            private readonly object syncLock = new object();

            private readonly List<ISubscription<vCard>>
                newSubscriptions = new List<ISubscription<vCard>>();

            public void AddSubscription(ISubscription<vCard> s)
            {
                lock (syncLock)
                {
                    newSubscriptions.Add(s);
                }
            }

            public List<ISubscription<vCard>> GetSubscriptions()
            {
                return new List<ISubscription<vCard>>(newSubscriptions);
            }
        }

        /// <summary>
        /// Private, so only this class can throw or catch it to end a pass as aborted.
        /// </summary>
        private class SyncAbortException : Exception
        {
        }
    }
}
