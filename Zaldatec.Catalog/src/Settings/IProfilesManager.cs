using System.Collections.Generic;
using Zaldatec.Catalog.Config;

namespace Zaldatec.Catalog.Settings
{
    /// <summary>
    /// This inteface defines methods for managing a set of profiles.
    /// </summary>
    public interface IProfilesManager
    {
        /// <summary>
        /// Gets all profile names stored in the profiles.config file
        /// </summary>
        /// <returns></returns>
        IEnumerable<string> GetProfileNames();

        /// <summary>
        /// Gets all profile names. Adds a couple of seconds to the load time the first time executed.
        /// </summary>
        /// <returns></returns>
        IEnumerable<string> GetProfileNamesWithCache(ref Xml config);

        /// <summary>
        /// Gets a profile
        /// </summary>
        /// <param name="profileName">The name of the profile to retrieve</param>
        /// <returns></returns>
        Profile GetProfile(string profileName);

        /// <summary>
        /// Creates a new profile
        /// </summary>
        /// <param name="profileName">The name of the profile to create</param>
        /// <returns></returns>
        Profile CreateProfile(string profileName);

        /// <summary>
        /// Deletes an existing profile
        /// </summary>
        /// <param name="profileName">The name of the profile to be deleted</param>
        void DeleteProfile(string profileName);

        /// <summary>
        /// Creates the profiles file when it is missing, with one entry for the default profile. An
        /// existing file is left as it is, even if it lists no profiles.
        /// </summary>
        void EnsureProfilesConfigFileExists();
    }
}
