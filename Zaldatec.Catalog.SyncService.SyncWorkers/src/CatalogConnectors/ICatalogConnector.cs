/*
 * Declares where synced data is sent: contacts are sent asynchronously with a boolean result, and
 * a contact's calendar is sent either as a full set or as grouped changes.
 */
using Zaldatec.Catalog.HelperClasses.Asyncs;
using Zaldatec.Catalog.SyncService.SyncWorkers.DataSources;
using System.Collections.Generic;

namespace Zaldatec.Catalog.SyncService.SyncWorkers.CatalogConnectors
{
    public interface ICatalogConnector<TContactType, TCalendarItemType>
    {
        /// <summary>
        /// The task's boolean is the success flag that the informative connector logs.
        /// </summary>
        IAsyncTask<bool> SendContactsAsync(IEnumerable<TContactType> contacts);

        void SendCalendarData(TContactType contact, ICalendarDataContainer<TCalendarItemType> data);

        void SendCalendarDataChanges(TContactType contact, ICalendarChangesDataContainer<TCalendarItemType> data);
    }
}
