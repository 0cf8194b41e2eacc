using System;

namespace Zaldatec.Catalog.DataAccess
{
    /// <summary>
    /// Carries the property whose value changed, or which was added to or removed from an element.
    /// </summary>
    public class PropertyChangeEventArgs : EventArgs
    {
        /// <summary>
        /// One argument type serves value change, add and remove; the event raised tells which.
        /// </summary>
        public PropertyChangeEventArgs(IProperty property)
        {
            Property = property;
        }

        public IProperty Property { get; }
    }
}
