/*
 * Stands in for a real catalog connector and sends nothing: each call only writes an info line
 * naming the contact or the number of contacts. The factory method returns the same instance, so
 * it can be passed wherever an ICatalogConnectorFactory is expected. SendContactsAsync builds its
 * log line inside a task whose body always returns true, so a caller's continuation chain goes on
 * as if the upload had worked.
 */
using System.Collections.Generic;
using System.Linq;
using Zaldatec.Catalog.HelperClasses.Asyncs;
using Zaldatec.Catalog.Providers.Exchange2010WebServices;
using static Zaldatec.Catalog.Statics;
using Zaldatec.Catalog.SyncService.SyncWorkers.CatalogConnectors;
using Zaldatec.Catalog.SyncService.SyncWorkers.DataSources;

namespace Zaldatec.Catalog.SyncService.SyncWorkers.Exchange.Diagnostics
{
    internal class DiagnosticsCatalogConnector : ICatalogConnectorFactory, ICatalogConnector<vCard, CalendarItemType>
    {
        private readonly ILogger logger;

        public DiagnosticsCatalogConnector(ILogger logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Returns this instance instead of building a new one, so every Create call shares the one
        /// logger.
        /// </summary>
        public ICatalogConnector<vCard, CalendarItemType> Create()
        {
            return this;
        }

        public void SendCalendarData(vCard contact, ICalendarDataContainer<CalendarItemType> data)
        {
            logger.LogInfo("CatalogConnector: Send calendar data for contact " + contact.UniqueIdentifier + " called");
        }

        public void SendCalendarDataChanges(vCard contact, ICalendarChangesDataContainer<CalendarItemType> data)
        {
            logger.LogInfo("CatalogConnector: Send calendar data changes for contact " + contact.UniqueIdentifier +
                           " called");
        }

        public IAsyncTask<bool> SendContactsAsync(IEnumerable<vCard> contacts)
        {
            return AsyncTaskFactory.Create(() =>
            {
                // Count() walks the whole sequence when the task body runs, so a lazy sequence is
                // enumerated here.
                logger.LogInfo($"CatalogConnector: Send contacts ({contacts.Count()}) called");
                return true;
            });
        }
    }
}
