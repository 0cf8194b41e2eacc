/*
 * Pushes contacts and calendar items, both generic types, to a catalog; contacts can also be sent
 * asynchronously, and appointments are added, updated or deleted through separate calls.
 */
using System.Collections.Generic;
using Zaldatec.Catalog.HelperClasses.Asyncs;

namespace Zaldatec.Catalog.SyncService.CatalogConnectors
{
    public interface ICatalogConnector<TContactType, TCalendarItemType>
    {
        void SendContacts(IEnumerable<TContactType> contacts);
        /// <summary>
        /// Returns an IAsyncTask that yields a SendContactsResult.
        /// </summary>
        IAsyncTask<SendContactsResult> SendContactsAsync(IEnumerable<TContactType> contacts);
        void SendCalendars(IEnumerable<TCalendarItemType> calendars);
        void AddAppointments(IEnumerable<TCalendarItemType> appointments);
        void UpdateAppointments(IEnumerable<TCalendarItemType> appointments);
        void DeleteAppointments(IEnumerable<TCalendarItemType> appointments);
    }
}
