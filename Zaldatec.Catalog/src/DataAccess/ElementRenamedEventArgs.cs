using System;

namespace Zaldatec.Catalog.DataAccess
{
    /// <summary>
    /// Carries the name an element had before it was renamed.
    /// </summary>
    public class ElementRenamedEventArgs : EventArgs
    {
        /// <summary>
        /// oldName is stored exactly as given, null included.
        /// </summary>
        public ElementRenamedEventArgs(string oldName)
        {
            OldName = oldName;
        }

        public string OldName { get; }
    }
}
