/*
 * Wraps another catalog connector and adds info logging. Each call logs what is about to be sent,
 * naming contacts through the supplied id function, and then forwards the same arguments to the
 * wrapped connector. For contacts it also logs whether the wrapped send reported success, and
 * passes that flag on to the caller unchanged.
 */
using Zaldatec.Catalog.HelperClasses;
using Zaldatec.Catalog.HelperClasses.Asyncs;
using static Zaldatec.Catalog.Statics;
using Zaldatec.Catalog.SyncService.SyncWorkers.DataSources;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zaldatec.Catalog.SyncService.SyncWorkers.CatalogConnectors
{
    public class InformativeCatalogConnector<TContactType, TCalendarItemType> : ICatalogConnector<TContactType, TCalendarItemType>
    {
        private readonly ICatalogConnector<TContactType, TCalendarItemType> catalogConnector;
        private readonly ILogger logger;
        private readonly Func<TContactType, string> getContactId;

        public InformativeCatalogConnector(ICatalogConnector<TContactType, TCalendarItemType> catalogConnector, ILogger logger, Func<TContactType, string> getContactId)
        {
            this.catalogConnector = catalogConnector;
            this.logger = logger;
            this.getContactId = getContactId;
        }

        public void SendCalendarData(TContactType contact, ICalendarDataContainer<TCalendarItemType> data)
        {
            // data.Count is read for the message before forwarding, so the container must be
            // non-null here.
            logger.LogInfo(string.Format("Sending {0} calendar items for user {1}", data.Count, getContactId(contact)), true);
            catalogConnector.SendCalendarData(contact, data);
        }

        public void SendCalendarDataChanges(TContactType contact, ICalendarChangesDataContainer<TCalendarItemType> data)
        {
            logger.LogInfo(string.Format("Sending {0} modified calendar items for user {1}", data.Count, getContactId(contact)), true);
            catalogConnector.SendCalendarDataChanges(contact, data);
        }

        public IAsyncTask<bool> SendContactsAsync(IEnumerable<TContactType> contacts)
        {
            // Copies the sequence into a list once. The count, the id CSV in the log and the items
            // handed to the wrapped connector all then come from the same materialized items, and
            // a lazy source is not enumerated twice.
            var list = new List<TContactType>(contacts);

            logger.LogInfo(string.Format("Sending {0} contacts: ", list.Count)
                + StringFormatHelpers.GetCsvString(list.Select(c => getContactId(c))), true);

            // The continuation receives the wrapped connector's boolean, logs success or failure,
            // and returns that same value. Callers therefore see exactly what the wrapped
            // connector reported.
            return catalogConnector.SendContactsAsync(list).ContinueWith<bool>(result =>
            {
                if (result)
                {
                    logger.LogInfo("Contacts successfully sent", true);
                }
                else
                {
                    logger.LogInfo("Error occured when sending contacts", true);
                }

                return result;
            });
        }
    }
}
