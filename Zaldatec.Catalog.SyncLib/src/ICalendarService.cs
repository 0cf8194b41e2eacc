/*
 * Declares the calendar service contract, which pushes contacts, full calendar data per contact
 * and collected Exchange calendar changes, plus a factory that builds one from sync settings and a
 * logger.
 */
using System;
using System.Collections.Generic;
using Zaldatec.Catalog.Providers.Exchange2010ChangesCollector;
using Zaldatec.Catalog.Settings;
using Zaldatec.Catalog.SyncService.CatalogConnectors.RestApi;
using JalriZo.iCalendar;

namespace Zaldatec.Catalog.SyncLib
{
    public interface ICalendarService
    {
        void SendContacts(vCards vcards);
        void SendCalData(IEnumerable<Tuple<vCard, Calendar>> data);
        void SendCalDataChanges(IExchange2010CalendarChangesContainer data);
    }

    public interface ICalendarServiceFactory
    {
        ICalendarService Create(SyncSettings settings, Statics.ILogger logger);
    }
}
