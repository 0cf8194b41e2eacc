/*
 * Event data for a profile change: the kind of change, its section and entry, and the new value.
 * Section and entry are null for Name and ReadOnly changes, and the value is null for removals.
 * Properties are set only by the constructor.
 */
using System;

namespace Zaldatec.Catalog.Config
{
    /// <summary>
    /// Tells what changed in a profile.
    /// </summary>
    public class ProfileChangedArgs : EventArgs
    {
        public ProfileChangedArgs(ProfileChangeType changeType, string section, string entry, object value)
        {
            ChangeType = changeType;
            Section = section;
            Entry = entry;
            Value = value;
        }

        public ProfileChangeType ChangeType { get; private set; }
        public string Section { get; private set; }
        public string Entry { get; private set; }
        public object Value { get; private set; }
    }
}
