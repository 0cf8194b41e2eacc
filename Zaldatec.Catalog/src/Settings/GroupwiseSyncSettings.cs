/*
 * Reads the base settings and the provider's own section into public fields, with defaults for
 * missing entries: CSV mode on, change transfer off, UID prefix GW.
 */
using Zaldatec.Catalog.Config;

namespace Zaldatec.Catalog.Settings
{
    /// <summary>
    /// The settings of the GroupWise provider, from the section "ProviderGroupwise".
    /// </summary>
    public class GroupwiseSyncSettings : BaseSyncSettings
    {
        public const string Section = "ProviderGroupwise";

        public string _addressBook;
        public string _trustedAppKey;
        public string _CSVFilename;
        public bool _AddressBookCSVMode;
        public bool _TransferChanges;
        public string _UIDPrefix;
        public bool _debug;

        public GroupwiseSyncSettings(Profile profile)
        {
            LoadBaseSettings(profile);
            _addressBook = profile.GetValue(Section, "AddressBook", "");
            _trustedAppKey = profile.GetValue(Section, "TrustedAppKey", "");
            _CSVFilename = profile.GetValue(Section, "CSVFilename", "");
            _AddressBookCSVMode = profile.GetValue(Section, "CSVMode", true);
            _TransferChanges = profile.GetValue(Section, "TransferChanges", false);
            _UIDPrefix = profile.GetValue(Section, "UIDPrefix", "GW");
            // Read from the service section, not from this provider's section, so it follows the
            // same VerboseLogging entry as SyncSettings.VerboseLogging.
            _debug = profile.GetValue(ServiceSection, "VerboseLogging", false);
        }
    }
}
