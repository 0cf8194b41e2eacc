/*
 * Holds the settings shared by every provider and reads them from the profile's service section,
 * with defaults for missing entries. Subclasses call LoadBaseSettings from their own constructor
 * or load method and then read their own section, using GetEnum and SplitList for its entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zaldatec.Catalog.Config;

namespace Zaldatec.Catalog.Settings
{
    /// <summary>
    /// The settings every provider reads, from the profile's service section.
    /// </summary>
    public class BaseSyncSettings
    {
        public const string ServiceSection = "Service";

        public AuthenticationMethod Authentication { get; set; }
        public string UserName { get; set; } = "";
        public string Password { get; set; } = "";
        public bool SyncContactsOnly { get; set; }
        public bool _excludeCountryCode;
        public int _weeksAhead;

        protected void LoadBaseSettings(Profile profile)
        {
            Authentication = GetEnum(profile, ServiceSection, "Authentication", AuthenticationMethod.Integrated);
            UserName = profile.GetValue(ServiceSection, "UserName", "");
            Password = profile.GetValue(ServiceSection, "Password", "");
            SyncContactsOnly = profile.GetValue(ServiceSection, "SyncContactsOnly", false);
            _excludeCountryCode = profile.GetValue(ServiceSection, "ExcludeCountryCode", false);
            _weeksAhead = profile.GetValue(ServiceSection, "WeeksAhead", 4);
        }

        protected static T GetEnum<T>(Profile profile, string section, string entry, T defaultValue) where T : struct
        {
            T value;
            // Parsing ignores case, so "ntlm" reads as Ntlm; an empty or unknown entry falls back
            // to defaultValue. Numeric text also parses, even when no member has that number.
            return Enum.TryParse(profile.GetValue(section, entry, ""), true, out value) ? value : defaultValue;
        }

        /// <summary>
        /// Splits a list kept in one entry: items separated by ';' or new lines, trimmed, blank ones dropped.
        /// </summary>
        protected static IEnumerable<string> SplitList(string list)
        {
            // Example: " a ; ;b\n" gives a and b; the Where drops items that held only spaces.
            return list.Split(new[] { ';', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(item => item.Trim())
                .Where(item => item != "");
        }
    }
}
