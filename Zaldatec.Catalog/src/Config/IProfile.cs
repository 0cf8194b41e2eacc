using System;
using System.Data;

namespace Zaldatec.Catalog.Config
{
    /// <summary>
    /// Name here adds a setter and hides IReadOnlyProfile.Name; one public Name with get and set
    /// satisfies both. ICloneable comes through both interfaces, yet only one Clone is required.
    /// </summary>
    public interface IProfile : IReadOnlyProfile, ICloneable
    {
        /// <summary>
        /// Gets and sets the named identifier for the profile.
        /// </summary>
        string Name { get; set; }
        /// <summary>
        /// Gets the default name used when creating profiles.
        /// </summary>
        string DefaultName {get;}

        /// <summary>
        /// Gets and sets a value indicating whether to allow changes or not.
        /// </summary>
        bool ReadOnly { get; set; }

        /// <summary>
        /// Sets a value for the given section and entry.
        /// </summary>
        /// <param name="section">Name of the section to work on.</param>
        /// <param name="entry">Name of the entry within the given section.</param>
        /// <param name="value">Value to store.</param>
        void SetValue(string section, string entry, object value);

        /// <summary>
        /// Removes the given entry from the profile.
        /// </summary>
        /// <param name="section">Name of the section to remove the entry from.</param>
        /// <param name="entry">Name of the entry to remove.</param>
        void RemoveEntry(string section, string entry);

        /// <summary>
        /// Removes the entire section from the profile.
        /// </summary>
        /// <param name="section">Name of the section to remove.</param>
        void RemoveSection(string section);

        /// <summary>
        /// Overwrites the profile using a dataset as input.
        /// </summary>
        /// <param name="ds">An object with the new contents for the profile.</param>
        void SetDataSet(DataSet ds);

        /// <summary>
        /// Returns an object of the IReadOnlyProfile class.
        /// </summary>
        /// <returns>A reference to an object of the IReadOnlyProfile class.</returns>
        IReadOnlyProfile CloneReadOnly();

        /// <summary>
        /// Changing is the hook before a change is applied and Changed the notice after it, both
        /// using the delegates from ProfileChangeHandlers.
        /// </summary>
        event ProfileChangingHandler Changing;
        event ProfileChangedHandler Changed;
    }
}
