/*
 * Turns contacts and calendar data into the REST connector's records and sends them to the central
 * calendar service. CalendarServiceFactory builds connector settings from SyncSettings, with the
 * web service credentials, a 52428800-byte (50 MiB) batch limit and the Exchange contact field
 * mapping, then wraps the connector in a CalendarService. Each send method first checks that the
 * mandatory web service settings are filled; when they are not, it logs an offline notice and
 * returns without sending. Contacts become name/value dictionaries, while iCalendar components and
 * Exchange 2010 calendar items are turned into CalendarData by two nested converters and tagged
 * with the owning contact's identifier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static Zaldatec.Catalog.Statics;
using System.Collections;
using System.Diagnostics;
using Zaldatec.Catalog.SyncService.CatalogConnectors;
using Zaldatec.Catalog.SyncService.CatalogConnectors.RestApi;
using Zaldatec.Catalog.Settings;
using JalriZo.iCalendar;
using JalriZo.iCalendar.Components;
using JalriZo.iCalendar.Properties;
using Zaldatec.Catalog.Providers;

namespace Zaldatec.Catalog.SyncLib
{
	/// <summary>
    /// Adapter for Web services
	/// </summary>
    internal class CalendarServiceFactory : ICalendarServiceFactory
    {
        public CalendarServiceFactory(IRestApiConnectorFactory syncServiceFactory)
        {
            this.syncServiceFactory = syncServiceFactory;
        }

        /// <summary>
        /// Exchange settings are loaded again on every call. Each field mapping becomes a pair of
        /// its Value and its IsConstant flag, kept in mapping order.
        /// </summary>
        public ICalendarService Create(SyncSettings settings, ILogger logger)
        {
            var restApiSettings = new RestApiConnectorSettings()
            {
                ApiUrl = settings.CalendarServiceUrl,
                CustomerKey = settings.CustomerKey,
                Username = settings._webserviceusername,
                Password = settings._webservicepassword,
                AuthUrl = settings.AuthServiceUrl,
                ProfileFileName = settings.ProfileFileName,
                MaximumBatchSizeInBytes = 52428800,
                ContactFields = settings.LoadExchangeSettings().ContactFieldsMapping.Select(m => new Tuple<string, bool>(m.Value, m.IsConstant)).ToArray()
            };

            return new CalendarService(syncServiceFactory.Create(restApiSettings), settings, logger);
        }

        private IRestApiConnectorFactory syncServiceFactory;
    }

    internal class CalendarService : ICalendarService
    {
        public CalendarService(IRestApiConnector syncService, SyncSettings settings, ILogger logger)
        {
            _settings = settings;
            _logger = logger;
            _syncService = syncService;
        }

        public void SendContacts(vCards vcards)
        {
            // A null collection throws, while an empty one returns before the offline check, so it
            // logs nothing.
            if (vcards == null) throw new ArgumentNullException("vcards");
            if (vcards.Count == 0) return;

            if (!_settings.HasMandatoryWebServiceDataFilled())
            {
                _logger.Log("***** APPLICATION IS IN OFFLINE MODE. NO DATA IS SUBMITTED TO CENTRAL SERVER!. Change Web Service settings to avoid this behaviour.", EventLogEntryType.Information, false);
                return;
            }

            _logger.LogDebug(String.Format("About to send {0} vcards", vcards.Count));

            try
            {
                // A result without Success becomes a RestApiConnectorException inside the
                // continuation. Any exception reaching this try is logged as an error and
                // rethrown, so "Contacts sent OK" is written only when none escapes.
                _syncService.SendContactsAsync(vcards.Select(vc => new ContactData(ContactValues(vc)))).ContinueWith((d) =>
                {
                    if (!d.Success)
                    {
                        throw new RestApiConnectorException(d.ErrorMessage);
                    }
                }).Execute();
            }
            catch (Exception e)
            {
                _logger.Log("CalendarService: Failed to send contacts: " + Environment.NewLine + e.ToString(), EventLogEntryType.Error, false);
                throw;
            }

            _logger.Log("Contacts sent OK", EventLogEntryType.Information, true);
        }

        /// <summary>
        /// The values a contact is sent with: the attributes it was read with (Active Directory) and its vCard fields by
        /// their names, which are all a Domino or GroupWise contact has.
        /// </summary>
        private static Dictionary<string, object> ContactValues(vCard vc)
        {
            // Copies vc.Values first; the initializers below then overwrite any entry with the
            // same key. For example, a Values entry "Email" is replaced by the first email
            // address, or by null when there is none. Telephone takes the first non-empty number,
            // or null.
            return new Dictionary<string, object>(vc.Values)
            {
                ["UniqueIdentifier"] = vc.UniqueIdentifier,
                ["FormattedName"] = vc.FormattedName,
                ["FirstName"] = vc.FirstName,
                ["LastName"] = vc.LastName,
                ["Email"] = vc.Emails.Select(e => e.EmailAddress).FirstOrDefault(),
                ["Telephone"] = vc.Telephones.Select(t => t.TelephoneNumber).FirstOrDefault(t => !String.IsNullOrEmpty(t)),
                ["JobTitle"] = vc.JobTitle,
                ["Title"] = vc.Title,
                ["OrganizationalUnit"] = vc.OrganizationalUnit,
                ["Organization"] = vc.Organization
            };
        }

        public void SendCalData(IEnumerable<Tuple<vCard, Calendar>> data)
        {
            // The checks run in order: null throws, empty returns, and any pair with a null vCard
            // or calendar throws before anything is sent. Each check enumerates data again, and so
            // does the loop.
            if (data == null) { throw new ArgumentNullException("data"); }
            if (!data.Any()) { return; }
            if (data.Any(d => d.Item1 == null || d.Item2 == null)) { throw new ArgumentException("some of the pairs in the data have null values"); }

            if (!_settings.HasMandatoryWebServiceDataFilled())
            {
                _logger.Log("***** APPLICATION IS IN OFFLINE MODE. NO DATA IS SUBMITTED TO CENTRAL SERVER!. Change Web Service settings to avoid this behaviour.", EventLogEntryType.Information, false);
                return;
            }

            // Makes one SendCalendars call per pair. A failure is logged and rethrown, which stops
            // the remaining pairs while the earlier ones stay sent.
            foreach (var pair in data)
            {
                var vCard = pair.Item1;
                var calendar = pair.Item2;

                var converter = new JalriZoComponentToCalendarDataConverter();

                // ToArray fixes the converted objects, so the ContactId set below lands on the
                // same instances that are sent; a lazy Select would build new ones on each
                // enumeration.
                var calendarData = calendar
                    .Components
                    .OfType<Component>()
                    .Select(cc => converter.Convert(cc))
                    .ToArray();

                foreach (var cd in calendarData)
                {
                    // The component converter leaves ContactId unset, so every item is tied to its
                    // pair's vCard here.
                    cd.ContactId = vCard.UniqueIdentifier;
                }

                try
                {
                    _logger.LogDebug(String.Format("About to send {0} calendars", calendarData.Length));
                    _syncService.SendCalendars(calendarData);
                    _logger.Log("Calendars sent OK", EventLogEntryType.Information, true);
                }
                catch (Exception e)
                {
                    _logger.Log("CalendarService: Failed to send calendars: " + Environment.NewLine + e.ToString(), EventLogEntryType.Error, false);
                    throw;
                }
            }
        }

        public void SendCalDataChanges(Providers.Exchange2010ChangesCollector.IExchange2010CalendarChangesContainer data)
        {
            if (!_settings.HasMandatoryWebServiceDataFilled())
            {
                _logger.Log("***** APPLICATION IS IN OFFLINE MODE. NO DATA IS SUBMITTED TO CENTRAL SERVER!. Change Changes Web Service settings to avoid this behaviour.", EventLogEntryType.Information, false);
                return;
            }

            // The converter throws when the contact's UniqueIdentifier is null or empty, before
            // anything is sent.
            var converter = new CalendarDataCalendarItemTypeConverter(data.VC.UniqueIdentifier);

            // Created, changed and deleted items are sent in that order, each only when there is
            // at least one. Nothing is caught, so a failure skips the later groups.
            var createdItems = data.GetCreatedItems(converter).ToArray();
            if (createdItems.Length > 0)
            {
                _logger.LogInfo(String.Format("About to send {0} new appointments", createdItems.Length), true);
                _syncService.AddAppointments(createdItems);
            }

            var changedItems = data.GetChangedItems(converter).ToArray();
            if (changedItems.Length > 0)
            {
                _logger.LogInfo(String.Format("About to send {0} modified appointments", changedItems.Length), true);
                _syncService.UpdateAppointments(changedItems);
            }

            var deletedItems = data.GetDeletedItems(converter).ToArray();
            if (deletedItems.Length > 0)
            {
                _logger.LogInfo(String.Format("About to send {0} deleted appointments", deletedItems.Length), true);
                _syncService.DeleteAppointments(deletedItems);
            }
        }

        private SyncSettings _settings;
        private ILogger _logger;
        IRestApiConnector _syncService;

        private class CalendarDataCalendarItemTypeConverter : IExchange2010CalendarItemConverter<CalendarData>
        {
            /// <summary>
            /// The contact identifier stamped on every converted item.
            /// </summary>
            private readonly string vcuid;

            public CalendarDataCalendarItemTypeConverter(string vcuid)
            {
                if (String.IsNullOrEmpty(vcuid)) { throw new ArgumentNullException("vcuid"); }
                this.vcuid = vcuid;
            }

            public CalendarData Convert(Providers.Exchange2010WebServices.CalendarItemType calendarItem)
            {
                try
                {
                    var result = new CalendarData();
                    result.ContactId = this.vcuid;

                    // Uses the Exchange item id when there is one and falls back to the iCalendar
                    // UID.
                    if (calendarItem.ItemId != null)
                    {
                        result.CalendarId = calendarItem.ItemId.Id.ToString();
                    }
                    else
                    {
                        result.CalendarId = calendarItem.UID;
                    }

                    result.Subject = calendarItem.Subject;
                    if (calendarItem.Body != null && calendarItem.Body.Value != null)
                    {
                        // The body is trimmed and then turned from HTML into text with newlines
                        // trimmed.
                        result.Description = Statics.HtmlToTextWithNewLineTrim(calendarItem.Body.Value.Trim());
                    }

                    // An unspecified start or end leaves the field at its default.
                    if (calendarItem.StartSpecified)
                    {
                        result.BeginTime = calendarItem.Start;
                    }

                    if (calendarItem.EndSpecified)
                    {
                        result.EndTime = calendarItem.End;
                    }

                    // Private only when a sensitivity is given and it is not Normal; an
                    // unspecified sensitivity counts as public.
                    result.IsPrivate = calendarItem.SensitivitySpecified && calendarItem.Sensitivity != Providers.Exchange2010WebServices.SensitivityChoicesType.Normal;

                    // Available when no free/busy status is given or when it is Free; any other
                    // given status, such as Busy, counts as unavailable.
                    result.IsAvailable = !calendarItem.LegacyFreeBusyStatusSpecified || calendarItem.LegacyFreeBusyStatus == Providers.Exchange2010WebServices.LegacyFreeBusyType.Free;
                    // Priority is the numeric value of the Importance enum.
                    result.Priority = System.Convert.ToInt32(calendarItem.Importance);
                    result.Location = calendarItem.Location;

                    // Uses the last-modified time, falls back to the creation time, and leaves the
                    // default when neither is given.
                    if (calendarItem.LastModifiedTimeSpecified)
                    {
                        result.LastModified = calendarItem.LastModifiedTime;
                    }
                    else if (calendarItem.DateTimeCreatedSpecified)
                    {
                        result.LastModified = calendarItem.DateTimeCreated;
                    }
                    // The subject and description are blanked after all fields are filled, while
                    // the location, times and availability are still sent.
                    if (result.IsPrivate)
                    {
                        result.Subject = string.Empty;
                        result.Description = string.Empty;
                    }

                    return result;
                }
                catch (Exception e)
                {
                    throw new Exception("Failed to convert CalendarItem to CalendarData: " + e.ToString(), e);
                }
            }
        }

        private class JalriZoComponentToCalendarDataConverter
        {
            /// <summary>
            /// A component without a Classification yields an empty string, which is not "PUBLIC",
            /// so it counts as private. A missing Status likewise makes it unavailable, since only
            /// "FREE" counts as free.
            /// </summary>
            public CalendarData Convert(Component component)
            {
                return new CalendarData()
                {
                    CalendarId = this.GetStringValue<UniqueIdentifier>(component),
                    Subject = this.GetStringValue<Summary>(component),
                    Description = this.GetStringValue<Description>(component),
                    BeginTime = this.GetValue<DateTimeStart, DateTime>(component, p => p.DateTime),
                    EndTime = this.GetValue<DateTimeEnd, DateTime>(component, p => p.DateTime),
                    IsPrivate = this.GetStringValue<Classification>(component).ToUpperInvariant() != "PUBLIC",
                    IsAvailable = this.GetStringValue<Status>(component).ToUpperInvariant() == "FREE",
                    Priority = this.GetValue<Priority, int>(component, p => p.Level),
                    Location = this.GetStringValue<Location>(component),
                    LastModified = this.GetValue<LastModified, DateTime>(component, p => p.DateTime)
                };
            }

            /// <summary>
            /// Takes the first property of type T and gives an empty string when there is none or
            /// when its value is null, so the ToUpperInvariant calls above never get null.
            /// </summary>
            private string GetStringValue<T>(Component c) where T : Property
            {
                return c.Properties.OfType<T>().Select(p => p.Value).FirstOrDefault() ?? String.Empty;
            }

            /// <summary>
            /// Returns default(TResult) when the property is absent: DateTime.MinValue for the
            /// times and 0 for the priority.
            /// </summary>
            private TResult GetValue<TProperty, TResult>(Component c, Func<TProperty, TResult> getValue) where TProperty : Property
            {
                return c.Properties.OfType<TProperty>().Select(p => getValue(p)).FirstOrDefault();
            }
        }
    }
}
