/*
 * Runs the complete sync worker for Exchange2007, Domino and Groupwise profiles and checks what it
 * uploads to a catalog StandIn. That StandIn's store directory receives contacts.json,
 * calendars.json and requests.log. Run writes the shared Service settings and lets the caller's
 * configure add provider settings, then loads SyncSettings, starts the worker from WorkerFactory
 * and runs the check. It stops the worker in finally, before the catalog StandIn is disposed. The
 * helpers prepare a private copy of the provider data, so change tests can edit it while the
 * worker runs and then wait through StandIn.Stored for the new upload.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using Zaldatec.Catalog.Config;
using Zaldatec.Catalog.Settings;
using Zaldatec.Catalog.SyncLib;

namespace Zaldatec.Catalog.Tests
{
    public class LegacyWorkerTests
    {
        [Fact]
        public void Exchange2007ProfileSendsAdContactsAndEwsCalendarsThroughTheProfilesFilters()
        {
            Exchange2007(false, (store, data) =>
            {
                // ContactFieldsMapping puts userprincipalname first, so each stored contact's
                // first field is its principal name. The values are sorted so the check does not
                // depend on upload order.
                Assert.Equal(new[] { "alice@zaldatec.test", "carol@zaldatec.test" }, StandIn.Stored(store, "contacts.json", a => a.Count == 2).Select(c => (string)c[0]).OrderBy(c => c));
                var items = StandIn.Stored(store, "calendars.json", a => a.Count == 6);
                // Each item is rendered as id, subject and IsPrivate. Private items carry an empty
                // subject, hence the double space; the second mailbox's second item is private
                // because the helper set its Sensitivity. The repeating item appears as three ids
                // with numbered suffixes.
                Assert.Equal(new[] { "AAMkAlice-1 Project review False", "AAMkAlice-2  True", "AAMkAlice-4-1 Team stand-up False", "AAMkAlice-4-2 Team stand-up False",
                    "AAMkAlice-4-3 Team stand-up False", "AAMkCarol-2  True" }, items.Select(i => $"{i["ExternalCalendarId"]} {i["Subject"]} {i["IsPrivate"]}").OrderBy(i => i));
                // LocationReplaceEnabled together with LocationReplaceText gives every item the
                // Location Office, private items included.
                Assert.All(items, i => Assert.Equal("Office", (string)i["Location"]));
            });
        }

        [Fact]
        public void Exchange2007ChangeFoundByPollingSendsThatCalendarAgain()
        {
            Exchange2007(true, (store, data) =>
            {
                // The test waits for the first complete upload before editing, so the edit counts
                // as a change.
                StandIn.Stored(store, "calendars.json", a => a.Count == 6);
                // Only the JSON-quoted subject is replaced, so other text containing the same
                // words is left alone.
                File.WriteAllText(data, File.ReadAllText(data).Replace("\"Project review\"", "\"Project review moved\""));
                // The new subject must arrive while the item count stays at six; subscribe=true
                // switches on the polling that finds it.
                StandIn.Stored(store, "calendars.json", a => a.Count == 6 && a.Any(i => (string)i["Subject"] == "Project review moved"));
            });
        }

        [Fact]
        public void Exchange2007ChangeAfterTheDailyFullSyncIsStillSent()
        {
            string fullSyncTime = DateTime.Now.AddSeconds(10).ToString("HH:mm:ss"); // lands in one of the changed data syncs, which take some 4 s each, 0.1 s apart
            Exchange2007(true, (store, data) =>
            {
                // Counts the lines in requests.log that mention the given request path. The
                // conditions passed to Stored below ignore the file's array and use this count
                // instead.
                Func<string, int> sent = request => File.ReadAllLines(Path.Combine(store, "requests.log")).Count(line => line.Contains(request));
                // Waiting for at least two contact uploads means the run at ContactSyncTime has
                // been reached.
                StandIn.Stored(store, "contacts.json", a => sent("contacts/upload") >= 2);
                // The count is taken only now, so the next condition waits for a calendar upload
                // that comes after that run.
                int calendarUploads = sent("calendars/upload");
                StandIn.Stored(store, "calendars.json", a => sent("calendars/upload") > calendarUploads);
                // The edit comes after the daily run, and the moved subject must still be
                // uploaded.
                File.WriteAllText(data, File.ReadAllText(data).Replace("\"Project review\"", "\"Project review moved\""));
                StandIn.Stored(store, "calendars.json", a => a.Any(i => (string)i["Subject"] == "Project review moved"));
            }, profile =>
            {
                // These values override Run's defaults because configure runs after them: a 100 ms
                // timer, and one second each for the calendar delay and the catalog interval.
                profile.SetValue("Service", "TimerInterval", 100);
                profile.SetValue("Service", "CalendarDelay", 1000);
                profile.SetValue("Service", "ContactSyncTime", fullSyncTime);
                profile.SetValue("Service", "CatalogDataInterval", 1000);
            });
        }

        [Fact]
        public void DominoProfileSendsPeopleAndTheirCalendars()
        {
            Domino(false, (store, data) =>
            {
                // With the UniqueIdentifier;FormattedName;Email mapping, each contact is the mail
                // database path, the name and the address joined by spaces.
                Assert.Equal(new[] { "mail\\asmith.nsf Alice Smith alice@zaldatec.test", "mail\\cjensen.nsf Carol M Jensen carol@zaldatec.test" },
                    StandIn.Stored(store, "contacts.json", a => a.Count == 2).Select(c => string.Join(" ", c)).OrderBy(c => c));
                var items = StandIn.Stored(store, "calendars.json", a => a.Count == 6);
                // The weekly entry appears three times among the six uploaded items.
                Assert.Equal(3, items.Count(i => (string)i["Subject"] == "Weekly status"));
                Assert.Equal("Project kickoff", (string)items.Single(i => (string)i["ExternalCalendarId"] == "5D21C0B7E8F94A3BC1258A6F0032B001")["Subject"]);
            });
        }

        [Fact]
        public void DominoChangedBusytimeSendsThatPersonsCalendarAgain()
        {
            Domino(true, (store, data) =>
            {
                StandIn.Stored(store, "calendars.json", a => a.Count == 6);
                // Edits both the subject and a time value in the copied data, and the re-upload
                // must carry the new subject.
                File.WriteAllText(data, File.ReadAllText(data).Replace("Customer visit", "Customer visit moved").Replace("-20 12:00", "+1 00:00"));
                StandIn.Stored(store, "calendars.json", a => a.Any(i => (string)i["Subject"] == "Customer visit moved"));
            });
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void GroupwiseProfileSendsAddressBookOrCsvContactsAndTheirCalendars(bool csvMode)
        {
            string dir = StandIn.TempDir(), data = Path.Combine(dir, "groupwise.xml"); // the stand-in keeps a data file's state per process
            // Each run gets its own copy of the data file.
            File.Copy(Path.Combine(StandIn.Root, "stubs", "Groupwise", "groupwise.xml"), data);
            Environment.SetEnvironmentVariable("GROUPWISE_DATA", data);
            Run(dir, "Groupwise", false, profile =>
            {
                profile.SetValue("Service", "UserName", "catsync");
                profile.SetValue("Service", "Password", "gw-secret");
                profile.SetValue("ProviderGroupwise", "TrustedAppKey", "zaldatec-trusted-key");
                profile.SetValue("ProviderGroupwise", "CSVMode", csvMode);
                profile.SetValue("ProviderGroupwise", "CSVFilename", Path.Combine(StandIn.Root, "stubs", "Groupwise", "addressbook.csv"));
                profile.SetValue("ProviderGroupwise", "TransferChanges", true);
                // The field mapping is set in the ProviderExchange section here as well, just as
                // in the Domino helper.
                profile.SetValue("ProviderExchange", "ContactFieldsMapping", "UniqueIdentifier;FormattedName;Email;Title");
            }, store =>
            {
                // In CSV mode the second contact's identifier comes from the CSV file; otherwise
                // it comes from the address book.
                string alice = "B3F1A2C4-5D6E-4F70-8A91-0B2C3D4E5F01", carol = csvMode ? "GW-carol" : "B3F1A2C4-5D6E-4F70-8A91-0B2C3D4E5F02";
                // Only the address book supplies the first contact's title. CSV mode leaves that
                // fourth field empty, so the joined string ends in a space.
                Assert.Equal(new[] { alice + " Alice Smith alice@zaldatec.test " + (csvMode ? "" : "Sales Manager"), carol + " Carol M Jensen carol@zaldatec.test " },
                    StandIn.Stored(store, "contacts.json", a => a.Count == 2).Select(c => string.Join(" ", c)).OrderBy(c => c));
                // Of the three items, one is private with an empty subject, giving a double space
                // before True, and two have subjects.
                Assert.Equal(new[] { alice + "  True", alice + " Project kickoff False", carol + " Customer visit False" },
                    StandIn.Stored(store, "calendars.json", a => a.Count == 3).Select(i => $"{i["ExternalContactId"]} {i["Subject"]} {i["IsPrivate"]}").OrderBy(i => i));
            });
        }

        /// <summary>
        /// subscribe is passed to Run as trackChanges. configure, if given, runs after the helper's
        /// own Exchange settings and can override them.
        /// </summary>
        private static void Exchange2007(bool subscribe, Action<string, string> check, Action<Xml> configure = null)
        {
            StandIn.EnsureLdap();
            string dir = StandIn.TempDir(), data = Path.Combine(dir, "mailboxes.json");
            var mailboxes = JObject.Parse(File.ReadAllText(Path.Combine(StandIn.Root, "stubs", "ews", "mailboxes.json")));
            // Marks the second item of one mailbox as Confidential in the copy; the checks expect
            // it back as a private item with an empty subject.
            mailboxes["carol@zaldatec.test"][1]["Sensitivity"] = "Confidential";
            File.WriteAllText(data, mailboxes.ToString());
            // The EWS StandIn is disposed only after Run returns, which is after the worker has
            // stopped.
            using (var ews = new StandIn("ews/server.py", "--data", data))
            {
                Run(dir, "Exchange2007", subscribe, profile =>
                {
                    profile.SetValue("ProviderExchange", "LdapServer", "127.0.0.1:10389");
                    profile.SetValue("ProviderExchange", "AlternativeURIEnabled", true);
                    profile.SetValue("ProviderExchange", "AlternativeURI", ews.Url + "/EWS/");
                    profile.SetValue("ProviderExchange", "ContactFieldsMapping", "userprincipalname;displayname;mail");
                    // The exclusion of free and tentative items and the location replacement are
                    // all set in the Service section.
                    profile.SetValue("Service", "ExcludeFreeItems", true);
                    profile.SetValue("Service", "ExcludeTentativeItems", true);
                    profile.SetValue("Service", "LocationReplaceEnabled", true);
                    profile.SetValue("Service", "LocationReplaceText", "Office");
                    configure?.Invoke(profile);
                }, store => check(store, data));
            }
        }

        private static void Domino(bool trackChanges, Action<string, string> check)
        {
            string dir = StandIn.TempDir(), data = Path.Combine(dir, "domino.xml");
            File.Copy(Path.Combine(StandIn.Root, "stubs", "Domino", "domino.xml"), data);
            // The environment variable applies to the whole process, so it points the provider
            // built in Run at this test's copy.
            Environment.SetEnvironmentVariable("DOMINO_DATA", data);
            Run(dir, "Domino", trackChanges, profile =>
            {
                profile.SetValue("ProviderDomino", "Host", "Domino1/Zaldatec");
                profile.SetValue("Service", "Password", "notes");
                profile.SetValue("ProviderExchange", "ContactFieldsMapping", "UniqueIdentifier;FormattedName;Email");
            }, store => check(store, data));
        }

        private static void Run(string dir, string provider, bool trackChanges, Action<Xml> configure, Action<string> check)
        {
            // check receives the catalog StandIn's store directory.
            string store = Path.Combine(dir, "catalog");
            using (var catalog = new StandIn("catalog/server.py", "--store", store))
            {
                // The profile file is named after the provider and placed in the test's directory.
                var profile = new Xml(Path.Combine(dir, provider + ".xml"));
                profile.SetValue("Service", "Provider", provider);
                profile.SetValue("Service", "CalendarServiceUrl", catalog.Url);
                profile.SetValue("Service", "AuthServiceUrl", catalog.Url + "/auth/LogIn");
                profile.SetValue("Service", "CustomerKey", "demo");
                profile.SetValue("Service", "WebServiceUserName", "sync");
                profile.SetValue("Service", "WebServicePassword", "sync");
                // The default is a one-second timer, which configure can override because it runs
                // after these settings.
                profile.SetValue("Service", "TimerInterval", 1000);
                // trackChanges turns on subscriptions, and the change tests depend on them for
                // their updates.
                profile.SetValue("Service", "EnableSubscription", trackChanges);
                configure(profile);
                var settings = new SyncSettings(profile);
                // Load reads the profile into the settings before the worker is built.
                settings.Load();

                IWorker worker = new WorkerFactory().Create(settings);
                // IsType requires exactly Worker, not a derived type.
                Assert.IsType<Worker>(worker);
                // The worker is stopped in finally, so a failed check does not leave it running
                // when the catalog StandIn is disposed.
                worker.start();
                try { check(store); }
                finally { worker.stop(); }
            }
        }
    }
}
