using Zaldatec.Catalog.Config;

namespace Zaldatec.Catalog.Settings
{
    /// <summary>
    /// The settings of the Domino provider, from the section "ProviderDomino".
    /// </summary>
    public class DominoSyncSettings : BaseSyncSettings
    {
        public const string Section = "ProviderDomino";

        public string _dominoHost;

        /// <summary>
        /// Every setting keeps its field default; no profile is read.
        /// </summary>
        public DominoSyncSettings()
        {
        }

        public DominoSyncSettings(Profile profile)
        {
            LoadBaseSettings(profile);
            // An empty host when the entry is missing.
            _dominoHost = profile.GetValue(Section, "Host", "");
        }
    }
}
