/*
 * Runs a one-off diagnostic pass for a single sync profile and writes every step to an IAuditing
 * sink. Exchange 2010, Exchange 365 and Azure AD profiles are handed to a diagnostics sync worker
 * factory that runs one full sync. Other providers are walked step by step. The provider lists
 * users, the calendar filter drops excluded ones, and at most ten are kept. Their calendars are
 * then fetched, filtered and serialized, and when performActualSync is set, contacts and calendars
 * are also sent to the calendar service. The nested Logger turns the ILogger calls of those
 * components into audit lines.
 */
using System;
using System.Linq;
using Zaldatec.Catalog.Config;
using Zaldatec.Catalog.Providers;
using Zaldatec.Catalog.Settings;
using Zaldatec.Catalog.SyncService.CatalogConnectors.RestApi;
using JalriZo.iCalendar;
using Zaldatec.Catalog;
using Zaldatec.Catalog.SyncService.SyncWorkers.Exchange.Diagnostics;

namespace Zaldatec.Catalog.SyncLib
{
    /// <summary>
    /// Holds the settings, provider factory and audit sink given at construction so Run can hand
    /// them to the static Diagnostics routine.
    /// </summary>
    class WorkerDiagnostics
    {
        private SyncSettings _settings;
        private IProviderFactory _providerFactory;
        private IAuditing _audit;

        public WorkerDiagnostics(SyncSettings settings, IProviderFactory providerFactory, IAuditing audit)
        {
            _settings = settings;
            _providerFactory = providerFactory;
            _audit = audit;
        }

        /// <summary>
        /// The default false skips both send steps in the step-by-step branch; for Exchange-family
        /// providers the flag is only passed on to the diagnostics factory.
        /// </summary>
        public void Run(bool performActualSync = false)
        {
            Diagnostics(performActualSync, _settings, _providerFactory, _audit);
        }

        static void Diagnostics(bool performActualSync, SyncSettings settings, IProviderFactory providerFactory, IAuditing audit)
        {
            if (settings._providerType == Provider.Exchange2010 || settings._providerType == Provider.Exchange365 || settings._providerType == Provider.AzureAd)
            {
                // A null source makes the Logger format an empty string before the colon, so its
                // lines start with ": "; FullSync is given a null sync state.
                DiagnosticsExchange2010SyncWorkerFactory factory = new DiagnosticsExchange2010SyncWorkerFactory(settings,new Logger(null,audit),performActualSync);
                factory.Create().FullSync(null);
            }
            else
            {
                CalendarFilter filter = new CalendarFilter(settings);

                audit.WriteLine("Creating provider object...");
                ProviderBase p = providerFactory.Create(settings, audit);
                if (settings.IsExchange2007orAboveProviderType())
                {
                    audit.WriteLine("Provider and connection properties: " + p.GetLogValues());
                }
                audit.WriteLine(string.Format("-{0} created...", p.GetType().ToString()));
                string rootOrgUnit = settings.LoadExchangeSettings()._organizationUnit;
                // An empty organization unit, or a non-Exchange provider type, leads to the
                // all-users message; the LDAP filter line below is written in both cases.
                if (rootOrgUnit != "" && settings.IsExchangeProviderType())
                {
                    audit.WriteLine(string.Format("Getting users in: {0}", rootOrgUnit));
                }
                else
                {
                    audit.WriteLine("Gettings all users...");
                }
                audit.WriteLine("With LDAP filter:" + settings.LoadExchangeSettings()._ldapFilter);
                vCards vcards = p.GetAllCatalogItems();
                audit.WriteLine(string.Format("Found {0} users in total.", vcards.Count));

                // The filter's return value is reported as the excluded count, and vcards.Count is
                // read again afterwards for the new total.
                int excludedCount = filter.RemoveExcludedvCards(vcards);
                audit.WriteLine(string.Format("{0} users were excluded. New total is {1}.", excludedCount, vcards.Count));

                audit.WriteLine("Picking maximum 10 users...");
                vCards newvcards = new vCards();
                // Keeps the first ten users in list order: with 25 users, indices 0 to 9 survive;
                // with 4, all four do.
                for (int i = 0; i < 10 && i < vcards.Count; i++)
                {
                    newvcards.Add(vcards[i]);
                }
                vcards = newvcards;

                // The service is always built from the REST connector factory here, independent of
                // the provider factory passed in.
                CalendarServiceFactory calendarServiceFactory = new CalendarServiceFactory(new RestApiConnectorFactory());
                ICalendarService cal = calendarServiceFactory.Create(settings, new Logger("calendar service", audit));

                // Contacts go in one call for the whole subset before any calendar is sent; a
                // failure is logged and the calendar loop still runs.
                if (performActualSync)
                {
                    try
                    {
                        audit.WriteLine("Sending contacts to the service...");
                        audit.WriteLine($"Using calendar service with the following settings:{Environment.NewLine}" +
                                        $"url: {settings.CalendarServiceUrl}{Environment.NewLine}" +
                                        $"customer key: {settings.CustomerKey}{Environment.NewLine}" +
                                        $"username: {settings._webserviceusername}");
                        cal.SendContacts(vcards);

                        audit.WriteLine("Contacts successfully sent");
                    }
                    catch (Exception e)
                    {
                        audit.WriteLine("Failed to send contacts");
                        audit.WriteLine(e.ToString());
                    }
                }

                for (int i = 0; i < vcards.Count; i++)
                {
                    vCard card = vcards[i];
                    // For Exchange 2007-or-later types the progress line needs an email, so a card
                    // without one is fetched with no progress line; other types log the name only.
                    if (settings.IsExchange2007orAboveProviderType())
                    {
                        if (card.Emails.Count > 0)
                        {
                            audit.WriteLine(string.Format("Getting calendar for user \"{0}\"...", card.FormattedName) + " (" + card.Emails.Item(0).EmailAddress + ")");
                        }
                    }
                    else
                    {
                        audit.WriteLine(string.Format("Getting calendar for user \"{0}\"...", card.FormattedName));
                    }
                    // The window starts one day back and ends _weeksAhead weeks ahead; with
                    // _weeksAhead = 3 it runs to 21 days from now.
                    Calendar c = p.GetCalendar(card, DateTime.Now.AddDays(-1), DateTime.Now.AddDays(settings._weeksAhead * 7));
                    if (c != null)
                    {
                        filter.ProcessCalendarRemoveAndReplace(c);


                        audit.WriteLine(string.Format("Converting {0} components to ICalendar...", c.Components.Count));
                        // The serialized text is not kept, but an exception thrown by the
                        // conversion propagates out of Diagnostics.
                        c.ToString();

                        if (performActualSync)
                        {
                            try
                            {
                                audit.WriteLine(string.Format("Sending calendars for {0} to the service...",card.UniqueIdentifier));
                                // Each user's calendar goes in its own one-element batch, so one
                                // failed user is logged and the loop moves on to the next.
                                cal.SendCalData(new[] {
                                    new Tuple<vCard, Calendar>(card, c)});

                                audit.WriteLine("Calendars successfully sent");
                            }
                            catch (Exception e)
                            {
                                audit.WriteLine("Failed to send calendar");
                                audit.WriteLine(e.ToString());
                            }
                        }
                    }
                    else
                    {
                        audit.WriteLine("User does not have a calendar (mailbox).");
                    }
                }
                // Reached even when sends failed, because those exceptions are caught and logged
                // above.
                audit.WriteLine("All tests completed successfully!");
            }
        }
        
        /// <summary>
        /// Turns every ILogger call into one audit line tagged with source and level; verbose flags
        /// are ignored, and LogError with an exception writes the message and exception message
        /// without the source.
        /// </summary>
        private class Logger : Statics.ILogger
        {
            private readonly string source;
            private readonly IAuditing audit;

        public Logger(string source, IAuditing audit)
        {
            this.source = source;
            this.audit = audit;
        }

        public void Log(string Message, System.Diagnostics.EventLogEntryType Status)
        {
            audit.WriteLine(string.Format("{0}: {1} ({2})", source, Message, Status));
        }

        public void Log(string Message, System.Diagnostics.EventLogEntryType Status, bool VerboseInfo)
        {
            audit.WriteLine(string.Format("{0}: {1} ({2})", source, Message, Status));
        }

        public void LogDebug(string Message)
        {
            audit.WriteLine(string.Format("{0} (debug): {1}", source, Message));
        }

        public void LogError(string Message)
        {
            audit.WriteLine(string.Format("{0} (error): {1}", source, Message));
        }

            public void LogSuccess(string Message)
            {
                audit.WriteLine(string.Format("{0} (success): {1}", source, Message));
            }

        public void LogInfo(string Message, bool verboseInfo)
        {
            audit.WriteLine(string.Format("{0} (info): {1}", source, Message));
        }

            public void LogError(string message, Exception exception)
            {
                audit.WriteLine(message + ": " + exception.Message);
            }
        }
    }
}
