/*
 * Drives the Exchange2007, Domino and Groupwise providers directly, without the sync worker, and
 * checks the catalog items and iCalendar text they return. Each test writes an Xml profile under a
 * temporary directory and builds provider settings from it, so a profile change only affects
 * settings built after it. Exchange tests first call StandIn.EnsureLdap for the local LDAP port
 * and start a StandIn with ews/server.py. Domino and Groupwise find their data through the
 * DOMINO_DATA and GROUPWISE_DATA environment variables.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using Zaldatec.Catalog.ActiveDirectory;
using Zaldatec.Catalog.Config;
using Zaldatec.Catalog.Providers;
using Zaldatec.Catalog.Settings;

namespace Zaldatec.Catalog.Tests
{
    public class LegacyProvidersTests
    {
        [Fact]
        public void Exchange2007ContactsCalendarsAndPolledChanges()
        {
            StandIn.EnsureLdap();
            // The mailbox data is copied to a temporary file because the test edits it later,
            // which leaves the shared stub file unchanged.
            string data = Path.Combine(StandIn.TempDir(), "mailboxes.json");
            File.WriteAllText(data, File.ReadAllText(Path.Combine(StandIn.Root, "stubs", "ews", "mailboxes.json")));
            using (var ews = new StandIn("ews/server.py", "--data", data))
            {
                var profile = Profile("ProviderExchange", "LdapServer", "127.0.0.1:10389");
                // AlternativeURI is set to the EWS StandIn's Url plus /EWS/.
                profile.SetValue("ProviderExchange", "AlternativeURI", ews.Url + "/EWS/");
                var provider = new Exchange2007(new ExchangeSyncSettings(profile), null);

                // ToDictionary throws on a repeated FormattedName, so the display names in the
                // data must be unique.
                var contacts = provider.GetAllCatalogItems().ToDictionary(c => c.FormattedName);
                Assert.Equal(new[] { "Alice Smith", "Carol White" }, contacts.Keys.OrderBy(k => k));
                var subscriptions = new URISubscriptions<SubscriptionUri>();
                // This overload also fills subscriptions, and the first entry's Uri and
                // SubscriptionId are used for polling below.
                string alice = provider.GetCalendar(contacts["Alice Smith"], DateTime.Today, DateTime.Today.AddDays(7), subscriptions, 60000).ToString();
                Assert.Equal(1, Count(alice, "SUMMARY:Project review"));
                // Lines are counted per priority value: one at 1, four at 5 and one at 9.
                Assert.Equal(new[] { 1, 4, 1 }, new[] { "PRIORITY:1", "PRIORITY:5", "PRIORITY:9" }.Select(p => Count(alice, p)));
                Assert.Equal(3, Count(alice, "RECURRENCE-ID"));
                Assert.Equal(1, Count(provider.GetCalendar(contacts["Carol White"], DateTime.Today, DateTime.Today.AddDays(7)).ToString(), "SUMMARY:Workshop"));

                // The watermark starts as the subscription's Uri and is passed by ref, so each
                // poll can update it for the next one.
                string watermark = subscriptions[0].Uri;
                // Nothing has changed yet, so the first poll reports false.
                Assert.False(provider.PollSubscriptions(contacts["Alice Smith"], ref watermark, subscriptions[0].SubscriptionId));
                // Changing one value in the copied data file must make the next poll report true.
                File.WriteAllText(data, File.ReadAllText(data).Replace("Room 101", "Room 102"));
                Assert.True(provider.PollSubscriptions(contacts["Alice Smith"], ref watermark, subscriptions[0].SubscriptionId));
                provider.UnSubscribe(contacts["Alice Smith"], "", subscriptions[0].SubscriptionId);
            }
        }

        [Fact]
        public void ExchangeReadsUsersWithoutMailboxWhenAskedAndGroupsWithParenthesesInTheirNames()
        {
            StandIn.EnsureLdap();
            var profile = Profile("ProviderExchange", "LdapServer", "127.0.0.1:10389");
            // An LDAP filter for all users combined with SyncUsersWithNoMailbox also returns the
            // user without a mailbox, three users in all.
            profile.SetValue("ProviderExchange", "LdapFilter", "(objectClass=user)");
            profile.SetValue("ProviderExchange", "SyncUsersWithNoMailbox", true);
            Assert.Equal(new[] { "Alice Smith", "Bob Jones", "Carol White" },
                new Exchange2007(new ExchangeSyncSettings(profile), null).GetAllCatalogItems().Select(c => c.FormattedName).OrderBy(n => n));

            profile.SetValue("ProviderExchange", "UseGroup", true);
            // IncludedGroups is a semicolon-separated list of distinguished names, and one group
            // name contains parentheses, which must be escaped inside an LDAP filter. Only members
            // of the listed groups remain.
            profile.SetValue("ProviderExchange", "IncludedGroups", "CN=Sync Users,OU=Groups,DC=zaldatec,DC=test;CN=Sales (EU),OU=Groups,DC=zaldatec,DC=test");
            Assert.Equal(new[] { "Alice Smith", "Carol White" },
                new Exchange2007(new ExchangeSyncSettings(profile), null).GetAllCatalogItems().Select(c => c.FormattedName).OrderBy(n => n));
        }

        [Fact]
        public void AdLayerWithoutOrganizationUnitSearchesTheWholeDomain()
        {
            StandIn.EnsureLdap();
            // With no organization unit given, the all-users search covers the whole domain. Both
            // using blocks dispose the layer and the search.
            using (ADLayer layer = new ADLayerFactory().Create("127.0.0.1:10389", null, new string[0], "(objectClass=user)"))
            using (ADSearch users = layer.AllUsers)
                Assert.Equal(3, users.SearchResult.Count);
        }

        [Fact]
        public void DominoPeopleAndCalendarWithRepeatingEntry()
        {
            // The test only reads the shipped data file, so no copy is made.
            Environment.SetEnvironmentVariable("DOMINO_DATA", Path.Combine(StandIn.Root, "stubs", "Domino", "domino.xml"));
            var profile = Profile("ProviderDomino", "Host", "Domino1/Zaldatec");
            profile.SetValue("Service", "Password", "notes");
            var provider = new Providers.Domino(new DominoSyncSettings(profile), null);

            var people = provider.GetAllCatalogItems().ToDictionary(c => c.FormattedName);
            Assert.Equal(new[] { "Alice Smith", "Carol M Jensen" }, people.Keys.OrderBy(k => k));
            string calendar = provider.GetCalendar(people["Alice Smith"], DateTime.Today, DateTime.Today.AddDays(10)).ToString();
            Assert.Equal(1, Count(calendar, "SUMMARY:Project kickoff"));
            // The repeating weekly entry yields two events within ten days, and there are four
            // VEVENT blocks in total.
            Assert.Equal(2, Count(calendar, "SUMMARY:Weekly status"));
            Assert.Equal(4, Count(calendar, "BEGIN:VEVENT"));
            // The three-string constructor must return the same people as the settings-based one.
            Assert.Equal(people.Keys.OrderBy(k => k), new Providers.Domino("", "notes", "Domino1/Zaldatec").GetAllCatalogItems().Select(c => c.FormattedName).OrderBy(k => k));
        }

        [Fact]
        public void GroupwiseAddressBookCsvAndCalendar()
        {
            Environment.SetEnvironmentVariable("GROUPWISE_DATA", Path.Combine(StandIn.Root, "stubs", "Groupwise", "groupwise.xml"));
            var profile = Profile("ProviderGroupwise", "TrustedAppKey", "zaldatec-trusted-key");
            profile.SetValue("Service", "UserName", "catsync");
            profile.SetValue("Service", "Password", "gw-secret");
            // CSVMode false makes the provider read the address book.
            profile.SetValue("ProviderGroupwise", "CSVMode", false);
            profile.SetValue("ProviderGroupwise", "CSVFilename", Path.Combine(StandIn.Root, "stubs", "Groupwise", "addressbook.csv"));
            var provider = new Groupwise(new GroupwiseSyncSettings(profile), null);

            var entries = provider.GetAllCatalogItems().ToDictionary(c => c.FormattedName);
            Assert.Equal(new[] { "Alice Smith", "Carol M Jensen" }, entries.Keys.OrderBy(k => k));
            string calendar = provider.GetCalendar(entries["Alice Smith"], DateTime.Today, DateTime.Today.AddDays(10)).ToString();
            Assert.Equal(1, Count(calendar, "SUMMARY:Project kickoff"));
            Assert.Equal(2, Count(calendar, "BEGIN:VEVENT"));

            // A new settings object is built after this change, because the first provider was
            // built from the earlier values.
            profile.SetValue("ProviderGroupwise", "CSVMode", true);
            var csv = new Groupwise(new GroupwiseSyncSettings(profile), null).GetAllCatalogItems();
            // The result is not sorted, so the CSV order is kept and the identifiers are compared
            // as given.
            Assert.Equal(new[] { "B3F1A2C4-5D6E-4F70-8A91-0B2C3D4E5F01", "GW-carol" }, csv.Select(c => c.UniqueIdentifier));
            Assert.Equal("Carol M Jensen", csv[1].FormattedName);
        }

        /// <summary>
        /// Writes one value into a new Xml profile in a temporary directory; tests then add further
        /// values with SetValue.
        /// </summary>
        private static Xml Profile(string section, string entry, object value)
        {
            var profile = new Xml(Path.Combine(StandIn.TempDir(), "profile.xml"));
            profile.SetValue(section, entry, value);
            return profile;
        }

        /// <summary>
        /// Counts lines that begin with line. Multiline makes ^ match after every newline, and
        /// Escape makes characters such as ( literal. Only the start is anchored, so a longer
        /// summary that begins the same way also counts.
        /// </summary>
        private static int Count(string text, string line) => Regex.Matches(text, "^" + Regex.Escape(line), RegexOptions.Multiline).Count;
    }
}
