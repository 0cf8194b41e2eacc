/*
 * Adapts a typed catalog connector so callers can work with vCard contacts and Exchange
 * CalendarItemType items. Contacts are converted in bulk before being sent. Calendar items are
 * converted by the data containers themselves, through a nested adapter that binds the owning
 * contact to the contact-aware converter. The calendar methods wrap any exception, and a failed
 * contact send result becomes an exception, so callers see CatalogConnectorSyncException in both
 * paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zaldatec.Catalog.HelperClasses.Asyncs;
using Zaldatec.Catalog.Providers.Exchange2010WebServices;
using Zaldatec.Catalog.SyncService.CatalogConnectors;
using Zaldatec.Catalog.SyncService.SyncWorkers.DataSources;

namespace Zaldatec.Catalog.SyncService.SyncWorkers.CatalogConnectors
{
    internal class GenericCatalogConnector<TContactType, TCalendarItemType> : ICatalogConnector<vCard, CalendarItemType>
    {
        private readonly SyncService.CatalogConnectors.ICatalogConnector<TContactType, TCalendarItemType> catalogConnector;
        private readonly IContactConverter<vCard, TContactType> contactConverter;
        private readonly ICalendarItemConverter<vCard, CalendarItemType, TCalendarItemType> calendarItemConverter;

        public GenericCatalogConnector(SyncService.CatalogConnectors.ICatalogConnector<TContactType, TCalendarItemType> catalogConnector,
            IContactConverter<vCard, TContactType> contactConverter,
            ICalendarItemConverter<vCard, CalendarItemType, TCalendarItemType> calendarItemConverter)
        {
            this.catalogConnector = catalogConnector;
            this.contactConverter = contactConverter;
            this.calendarItemConverter = calendarItemConverter;
        }

        public IAsyncTask<bool> SendContactsAsync(IEnumerable<vCard> contacts)
        {
            var convertedContacts = contacts.Select(contactConverter.Convert);
            // Materializes the lazy Select unless it is already a list, so the inner connector
            // receives a collection rather than a query that would rerun the converter on every
            // enumeration.
            var contactsCollection = convertedContacts as IList<TContactType> ?? convertedContacts.ToList();
            // A result whose Success is false becomes a CatalogConnectorSyncException carrying the
            // connector's ErrorMessage; a successful send maps to true.
            return catalogConnector.SendContactsAsync(contactsCollection).ContinueWith(result =>
            {
                if (!result.Success) throw new CatalogConnectorSyncException("Failed to send contacts: " + result.ErrorMessage);

                return true;
            });
        }

        public void SendCalendarData(vCard contact, ICalendarDataContainer<CalendarItemType> data)
        {
            try
            {
                // An empty container is not sent at all, so the inner connector never receives an
                // empty calendar batch.
                if (data.Count > 0)
                {
                    catalogConnector.SendCalendars(
                        data.GetItems<TCalendarItemType>(new CalendarItemConverter(contact, calendarItemConverter))
                    );
                }
            }
            catch (Exception e)
            {
                throw new CatalogConnectorSyncException("Failed to send calendar data", e);
            }
        }

        public void SendCalendarDataChanges(vCard contact, ICalendarChangesDataContainer<CalendarItemType> data)
        {
            try
            {
                // Creations, changes and deletions are sent in that order, each only when present
                // and each with a fresh converter bound to this contact; if a later call fails,
                // the earlier calls have already been made.
                if (data.HasCreatedItems)
                {
                    catalogConnector.AddAppointments(data.GetCreatedItems<TCalendarItemType>(new CalendarItemConverter(contact, calendarItemConverter)));
                }

                if (data.HasChangedItems)
                {
                    catalogConnector.UpdateAppointments(
                        data.GetChangedItems<TCalendarItemType>(new CalendarItemConverter(contact, calendarItemConverter))
                    );
                }

                if (data.HasDeletedItems)
                {
                    catalogConnector.DeleteAppointments(
                        data.GetDeletedItems<TCalendarItemType>(new CalendarItemConverter(contact, calendarItemConverter))
                    );
                }
            }
            catch (Exception e)
            {
                throw new CatalogConnectorSyncException("Failed to send calendar data changes", e);
            }
        }

        /// <summary>
        /// Holds one contact so the contact-aware converter can be handed to containers that
        /// convert items one at a time without knowing which contact they belong to.
        /// </summary>
        class CalendarItemConverter : ICalendarItemConverter<CalendarItemType, TCalendarItemType>
        {
            private readonly vCard contact;
            private readonly ICalendarItemConverter<vCard, CalendarItemType, TCalendarItemType> internalConverter;

            public CalendarItemConverter(vCard contact, ICalendarItemConverter<vCard, CalendarItemType, TCalendarItemType> internalConverter)
            {
                this.contact = contact;
                this.internalConverter = internalConverter;
            }

            public TCalendarItemType Convert(CalendarItemType source)
            {
                return internalConverter.Convert(contact, source);
            }
        }
    }
}
