/*
 * Base of stores that keep entries in named sections. Subclasses supply the raw get, set, remove
 * and listing members. On top of them this class builds typed reads with defaults, existence
 * checks, DataSet export and import, read-only cloning and the change events. The Name setter
 * shows the change order: VerifyNotReadOnly, then RaiseChanging, whose handlers can cancel, then
 * the change itself, then RaiseChanged with the same values. Setting Name or ReadOnly to its
 * current value raises nothing.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;

namespace Zaldatec.Catalog.Config
{
    /// <summary>
    /// A store of entries grouped in sections. Converts the stored values and raises the change events;
    /// the subclasses keep the entries.
    /// </summary>
    public abstract class Profile : IProfile
    {
        private string _name;
        /// <summary>
        /// Set directly, without events, by the copy constructor and by CloneReadOnly.
        /// </summary>
        private bool _readOnly;

        public event ProfileChangingHandler Changing;
        public event ProfileChangedHandler Changed;

        protected Profile(string name)
        {
            _name = name;
        }

        /// <summary>
        /// Copies the name, the read-only flag and UseCache but not the event subscribers, so a
        /// clone raises its events to nobody until handlers are added.
        /// </summary>
        protected Profile(Profile profile)
        {
            _name = profile._name;
            _readOnly = profile._readOnly;
            UseCache = profile.UseCache;
        }

        #region Properties
        public string Name
        {
            get { return _name; }
            set
            {
                VerifyNotReadOnly();
                // An unchanged name raises nothing; a cancelled Changing keeps the old name and
                // skips Changed.
                if (_name == value || !RaiseChanging(ProfileChangeType.Name, null, null, value))
                {
                    return;
                }
                _name = value;
                RaiseChanged(ProfileChangeType.Name, null, null, value);
            }
        }

        public abstract string DefaultName { get; }

        public bool ReadOnly
        {
            get { return _readOnly; }
            set
            {
                // ReadOnly can be changed even while it is set; only a Changing handler can stop
                // the change.
                if (_readOnly == value || !RaiseChanging(ProfileChangeType.ReadOnly, null, null, value))
                {
                    return;
                }
                _readOnly = value;
                RaiseChanged(ProfileChangeType.ReadOnly, null, null, value);
            }
        }

        /// <summary>
        /// Gets or sets whether the read contents are kept until the store changes.
        /// </summary>
        public bool UseCache { get; set; }
        #endregion

        #region Abstract members
        public abstract object GetValue(string section, string entry);
        public abstract void SetValue(string section, string entry, object value);
        public abstract void RemoveEntry(string section, string entry);
        public abstract void RemoveSection(string section);
        public abstract string[] GetEntryNames(string section);
        public abstract string[] GetSectionNames();
        public abstract object Clone();
        #endregion

        #region Typed values
        public virtual string GetValue(string section, string entry, string defaultValue)
        {
            // Any stored object comes back through ToString; only a missing entry gives the
            // default.
            object value = GetValue(section, entry);
            return value == null ? defaultValue : value.ToString();
        }

        public virtual int GetValue(string section, string entry, int defaultValue)
        {
            return ConvertValue(GetValue(section, entry), defaultValue, v => Convert.ToInt32(v, CultureInfo.InvariantCulture));
        }

        public virtual double GetValue(string section, string entry, double defaultValue)
        {
            // Invariant culture, so the decimal separator read here does not depend on the
            // machine's locale.
            return ConvertValue(GetValue(section, entry), defaultValue, v => Convert.ToDouble(v, CultureInfo.InvariantCulture));
        }

        public virtual bool GetValue(string section, string entry, bool defaultValue)
        {
            // Only text that Convert.ToBoolean accepts, such as "True" or "false", converts; "1"
            // or "yes" give the default.
            return ConvertValue(GetValue(section, entry), defaultValue, v => Convert.ToBoolean(v, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Null gives the default without calling convert, and format, overflow and cast failures
        /// give it too, while other exceptions propagate. For an int, "abc" fails to format and
        /// "2147483648" overflows, so both return defaultValue.
        /// </summary>
        private static T ConvertValue<T>(object value, T defaultValue, Func<object, T> convert)
        {
            if (value == null)
            {
                return defaultValue;
            }
            try
            {
                return convert(value);
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException)
            {
                return defaultValue;
            }
        }
        #endregion

        public virtual bool HasEntry(string section, string entry)
        {
            // An ordinal, case-sensitive match against every listed entry name of the section.
            return GetEntryNames(section).Contains(entry);
        }

        public virtual bool HasSection(string section)
        {
            return GetSectionNames().Contains(section);
        }

        public virtual IReadOnlyProfile CloneReadOnly()
        {
            // The flag is set on the copy directly, so no Changing or Changed is raised and the
            // original stays writable.
            Profile profile = (Profile)Clone();
            profile._readOnly = true;
            return profile;
        }

        #region DataSet
        /// <summary>
        /// Gets the profile as a DataSet: a table per section, a column per entry, one row of values.
        /// </summary>
        public virtual DataSet GetDataSet()
        {
            DataSet ds = new DataSet("profile");
            foreach (string section in GetSectionNames())
            {
                DataTable table = ds.Tables.Add(section);
                string[] entries = GetEntryNames(section);
                foreach (string entry in entries)
                {
                    table.Columns.Add(entry, typeof(string));
                }
                // Values are read per entry in the same order as the columns, so the single row
                // lines up with them.
                table.Rows.Add(entries.Select(entry => GetValue(section, entry)).ToArray());
            }
            return ds;
        }

        public virtual void SetDataSet(DataSet ds)
        {
            VerifyNotReadOnly();
            // Every existing section is removed first, so the store ends up holding only what the
            // DataSet has. Each removal and each set goes through the subclass's own members.
            foreach (string section in GetSectionNames())
            {
                RemoveSection(section);
            }
            foreach (DataTable table in ds.Tables)
            {
                foreach (DataColumn column in table.Columns)
                {
                    // Only the first row is read. A table without rows sets null for every column,
                    // and DBNull becomes null, which Xml treats as removing the entry.
                    object value = table.Rows.Count == 0 ? null : table.Rows[0][column];
                    SetValue(table.TableName, column.ColumnName, value == DBNull.Value ? null : value);
                }
            }
        }
        #endregion

        #region Helpers
        protected void VerifyNotReadOnly()
        {
            if (_readOnly)
            {
                throw new InvalidOperationException("The profile " + _name + " is read-only.");
            }
        }

        /// <summary>
        /// Handlers run in subscription order and share one args object, so a later handler can
        /// clear a Cancel set by an earlier one; the final Cancel decides.
        /// </summary>
        protected bool RaiseChanging(ProfileChangeType changeType, string section, string entry, object value)
        {
            ProfileChangingArgs e = new ProfileChangingArgs(changeType, section, entry, value);
            Changing?.Invoke(this, e);
            return !e.Cancel;
        }

        protected void RaiseChanged(ProfileChangeType changeType, string section, string entry, object value)
        {
            // Raised only after the change has been applied.
            Changed?.Invoke(this, new ProfileChangedArgs(changeType, section, entry, value));
        }
        #endregion
    }
}
