/*
 * Read-only view of a profile whose sections hold named entries: typed lookups, existence checks,
 * name listings and export as a DataSet.
 */
using System;
using System.Data;

namespace Zaldatec.Catalog.Config
{
    public interface IReadOnlyProfile : ICloneable
    {
        string Name { get; }

        object GetValue(string section, string entry);
        /// <summary>
        /// The overload is picked by the default value's type, which also sets the return type.
        /// </summary>
        string GetValue(string section, string entry, string defaultValue);
        int GetValue(string section, string entry, int defaultValue);
        double GetValue(string section, string entry, double defaultValue);
        bool GetValue(string section, string entry, bool defaultValue);

        bool HasEntry(string section, string entry);

        bool HasSection(string section);

        string[] GetEntryNames(string section);

        string[] GetSectionNames();

        DataSet GetDataSet();
    }
}
