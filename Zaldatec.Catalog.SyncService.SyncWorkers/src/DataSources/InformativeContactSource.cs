/*
 * Wraps a contact source so that fetching contacts logs a start message and then the number of
 * contacts received with a CSV of their ids.
 */
using Zaldatec.Catalog.HelperClasses;
using static Zaldatec.Catalog.Statics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zaldatec.Catalog.SyncService.SyncWorkers.DataSources
{
    public class InformativeContactSource<TContactType> : IContactSource<TContactType>
    {
        private readonly IContactSource<TContactType> contactSource;
        private readonly ILogger logger;
        private readonly Func<TContactType, string> getContactId;

        public InformativeContactSource(IContactSource<TContactType> contactSource, ILogger logger, Func<TContactType, string> getContactId)
        {
            this.contactSource = contactSource;
            this.logger = logger;
            this.getContactId = getContactId;
        }

        public IEnumerable<TContactType> GetAllContacts()
        {
            logger.LogInfo("Getting contacts", true);

            // Materializes the wrapped sequence once, so the logged count and ids match exactly
            // what is returned. Callers then get a list, so enumerating it again does not re-run
            // the provider or its filters.
            var list = new List<TContactType>(contactSource.GetAllContacts());

            logger.LogInfo(string.Format("Received {0} contacts: ", list.Count)
                + StringFormatHelpers.GetCsvString(list.Select(c => getContactId(c))), true);

            return list;
        }
    }
}
