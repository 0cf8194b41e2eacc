/*
 * Reads the pending events of an EWS subscription through the injected connector and wraps them,
 * with the contact they belong to, in a container that callers query by kind of change. The
 * container keeps the raw event sequence. Each Get method filters it by modification type and
 * passes every matching item to a converter supplied by the caller. Connector failures surface as
 * Exchange2010ProviderException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zaldatec.Catalog.Providers.Ews2010;

namespace Zaldatec.Catalog.Providers.Exchange2010ChangesCollector
{
    internal class Exchange2010CalendarChangesCollector : IExchange2010CalendarChangesCollector
    {
        private readonly IEwsConnector ewsConnector;

        public Exchange2010CalendarChangesCollector(IEwsConnector ewsConnector)
        {
            if (ewsConnector == null)
            {
                throw new ArgumentNullException("ewsConnector");
            }

            this.ewsConnector = ewsConnector;
        }

        #region IExchange2010CalendarChangesCollector Members

        /// <summary>
        /// Collects the changes of the contact's calendar since the subscription was last read.
        /// </summary>
        /// <returns>A container with collected data.</returns>
        /// <exception cref="Exchange2010ProviderException">If something went wrong.</exception>
        public IExchange2010CalendarChangesContainer Collect(vCard contact, IEwsSubscription subscription)
        {
            try
            {
                // An Ews2010ConnectorException from here is rethrown as
                // Exchange2010ProviderException with the same message and the original as inner
                // exception; other exception types pass through unchanged.
                var events = ewsConnector.GetSubscriptionEvents(subscription);
                // A null contact makes the container throw ArgumentNullException, which the catch
                // below does not match, so it reaches the caller as is.
                return new Exchange2010CalendarChangesContainer(contact, events);
            }
            catch (Ews2010ConnectorException ex)
            {
                throw new Exchange2010ProviderException(ex.Message, ex);
            }
        }

        #endregion

        private class Exchange2010CalendarChangesContainer : IExchange2010CalendarChangesContainer
        {
            /// <summary>
            /// Held as given, so every Get call enumerates this same sequence again.
            /// </summary>
            private readonly IEnumerable<CalendarItemModificationInfo> events;

            /// <exception cref="ArgumentNullException"><paramref name="vc"/> or <paramref name="events"/> is null.</exception>
            public Exchange2010CalendarChangesContainer(vCard vc, IEnumerable<CalendarItemModificationInfo> events)
            {
                if (vc == null)
                {
                    throw new ArgumentNullException("vc");
                }
                if (events == null)
                {
                    throw new ArgumentNullException("events");
                }
                VC = vc;
                this.events = events;
            }

            public vCard VC { get; private set; }

            #region IExchange2010CalendarChangesContainer Members

            public IEnumerable<T> GetCreatedItems<T>(IExchange2010CalendarItemConverter<T> converter)
            {
                // All three Get methods share one lazy pipeline: filter by type, then convert.
                // Nothing runs until the result is enumerated, and enumerating it twice calls the
                // converter twice per item.
                return ConvertItems(GetItems(CalendarItemModificationInfo.ModificationTypes.Created), converter);
            }

            public IEnumerable<T> GetChangedItems<T>(IExchange2010CalendarItemConverter<T> converter)
            {
                return ConvertItems(GetItems(CalendarItemModificationInfo.ModificationTypes.Updated), converter);
            }

            public IEnumerable<T> GetDeletedItems<T>(IExchange2010CalendarItemConverter<T> converter)
            {
                return ConvertItems(GetItems(CalendarItemModificationInfo.ModificationTypes.Deleted), converter);
            }

            #endregion

            private IEnumerable<CalendarItemModificationInfo> GetItems(
                CalendarItemModificationInfo.ModificationTypes choice)
            {
                // Events whose Choice is any other value are returned by none of the Get methods.
                return events.Where(info => info.Choice == choice);
            }

            private IEnumerable<T> ConvertItems<T>(IEnumerable<CalendarItemModificationInfo> items,
                                                   IExchange2010CalendarItemConverter<T> converter)
            {
                // Only each event's Item reaches the converter; the caller knows the kind of
                // change only from which Get method it called.
                return items.Select(info => converter.Convert(info.Item));
            }
        }
    }
}
