/*
 * Wraps a calendar changes source and adds info logging around each call, naming contacts through
 * the supplied id function. Calls, arguments and results pass through unchanged. Fetching and
 * subscription creation log once before and once after the wrapped call, so a start line with no
 * matching second line shows a call that threw or has not returned. Cancellation logs only before
 * forwarding.
 */
using System;
using static Zaldatec.Catalog.Statics;

namespace Zaldatec.Catalog.SyncService.SyncWorkers.DataSources
{
    public class InformativeCalendarChangesSource<TContactType, TCalendarItemType> : ICalendarChangesSource<TContactType, TCalendarItemType>
    {
        private readonly ICalendarChangesSource<TContactType, TCalendarItemType> calendarSource;
        private readonly ILogger logger;
        private readonly Func<TContactType, string> getContactId;

        public InformativeCalendarChangesSource(ICalendarChangesSource<TContactType, TCalendarItemType> calendarSource, ILogger logger, Func<TContactType, string> getContactId)
        {
            this.calendarSource = calendarSource;
            this.logger = logger;
            this.getContactId = getContactId;
        }

        public void CancelSubscription(ISubscription<TContactType> subscription)
        {
            // The contact id is taken from subscription.Contact, so each subscription must carry
            // its contact.
            logger.LogInfo(string.Format("Cancelling subscription for contact {0}", getContactId(subscription.Contact)), true);
            calendarSource.CancelSubscription(subscription);
        }

        public ISubscription<TContactType> CreateSubscription(TContactType contact)
        {
            logger.LogInfo(string.Format("Creating subscription for contact {0}", getContactId(contact)), true);
            var subscription = calendarSource.CreateSubscription(contact);
            // This line is reached only if the wrapped CreateSubscription returned without
            // throwing.
            logger.LogInfo(string.Format("Created subscription for contact {0}", getContactId(contact)), true);
            return subscription;
        }

        public ICalendarDataContainer<TCalendarItemType> GetCalendar(TContactType contact)
        {
            logger.LogInfo(string.Format("Getting calendar for contact {0}", getContactId(contact)), true);
            var container = calendarSource.GetCalendar(contact);
            // container.Count is read for the log, so the wrapped source must return a non-null
            // container.
            logger.LogInfo(string.Format("Received {0} calendar items for contact {1}", container.Count, getContactId(contact)), true);
            return container;
        }

        public ICalendarChangesDataContainer<TCalendarItemType> GetCalendarChanges(ISubscription<TContactType> subscription)
        {
            logger.LogInfo(string.Format("Getting calendar changes for contact {0}", getContactId(subscription.Contact)), true);
            var container = calendarSource.GetCalendarChanges(subscription);
            // The count logged is the changes container's Count, the same figure the catalog
            // connector logs when these changes are sent.
            logger.LogInfo(string.Format("Received {0} calendar changes for contact {1}", container.Count, getContactId(subscription.Contact)), true);
            return container;
        }
    }
}
