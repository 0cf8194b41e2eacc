using System;
using System.Collections.Generic;
using System.IO;
using Zaldatec.Catalog.Config;

namespace Zaldatec.Catalog.Settings
{
    /// <summary>
    /// Manages the profiles listed in the profiles file (section "Profiles": an entry per profile, its value the
    /// profile's file, relative to the profiles file's folder or absolute).
    /// </summary>
    public class ProfilesManager : IProfilesManager
    {
        public const string ProfilesSection = "Profiles";
        private const string DefaultProfileName = "Default";

        private readonly string _profilesConfigLocation;
        private readonly string _configXmlLocation;

        /// <param name="profilesConfigLocation">The file that lists the profiles.</param>
        /// <param name="configXmlLocation">The default profile, listed when the profiles file is first made.</param>
        public ProfilesManager(string profilesConfigLocation, string configXmlLocation)
        {
            _profilesConfigLocation = profilesConfigLocation;
            _configXmlLocation = configXmlLocation;
        }

        public IEnumerable<string> GetProfileNames()
        {
            // Each call opens the profiles file through its own Xml. GetProfileNamesWithCache is
            // the variant that reuses a cached reader.
            return new Xml(_profilesConfigLocation).GetEntryNames(ProfilesSection);
        }

        /// <summary>
        /// Gets the profile names through config, the profiles file read with a cache (made on the first call).
        /// </summary>
        public IEnumerable<string> GetProfileNamesWithCache(ref Xml config)
        {
            if (config == null)
            {
                // The reader is made only when the caller passes null. Through ref the caller
                // keeps it, so later calls with the same variable reuse its cache.
                config = new Xml(_profilesConfigLocation) { UseCache = true };
            }
            return config.GetEntryNames(ProfilesSection);
        }

        public Profile GetProfile(string profileName)
        {
            // A null value means no entry of that name and ends in the ArgumentException below.
            string fileName = new Xml(_profilesConfigLocation).GetValue(ProfilesSection, profileName, null);
            if (fileName == null)
            {
                throw new ArgumentException("No such profile: " + profileName, "profileName");
            }
            return new Xml(GetProfilePath(fileName));
        }

        /// <summary>
        /// Lists a new profile, kept in profileName.xml beside the profiles file.
        /// </summary>
        public Profile CreateProfile(string profileName)
        {
            // The entry holds only the file name, so GetProfilePath resolves it beside the
            // profiles file. Example: "Sales" is listed as Sales.xml.
            new Xml(_profilesConfigLocation).SetValue(ProfilesSection, profileName, profileName + ".xml");
            return GetProfile(profileName);
        }

        public void DeleteProfile(string profileName)
        {
            // The profile is looked up first, so an unknown name throws before anything is
            // removed.
            Profile profile = GetProfile(profileName);
            new Xml(_profilesConfigLocation).RemoveEntry(ProfilesSection, profileName);
            File.Delete(profile.Name);
        }

        public void EnsureProfilesConfigFileExists()
        {
            if (!File.Exists(_profilesConfigLocation))
            {
                // The Default entry holds configXmlLocation unchanged. When that path is absolute,
                // GetProfilePath keeps it as is.
                new Xml(_profilesConfigLocation).SetValue(ProfilesSection, DefaultProfileName, _configXmlLocation);
            }
        }

        private string GetProfilePath(string fileName)
        {
            // Path.Combine returns fileName alone when it is rooted. Example: profiles file
            // C:\App\profiles.config and entry Sales.xml give C:\App\Sales.xml.
            return Path.Combine(Path.GetDirectoryName(Path.GetFullPath(_profilesConfigLocation)), fileName);
        }
    }
}
