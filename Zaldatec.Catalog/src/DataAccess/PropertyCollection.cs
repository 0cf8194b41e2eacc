using System;
using System.Collections;
using System.Collections.Generic;

namespace Zaldatec.Catalog.DataAccess
{
    /// <summary>
    /// The properties of an element, in the order they were added, found by name ignoring case.
    /// </summary>
    public class PropertyCollection : IEnumerable<IProperty>
    {
        private readonly List<IProperty> _properties = new List<IProperty>();
        /// <summary>
        /// Names ignore case, so "Mail" and "MAIL" are one property. The list keeps the order in
        /// which properties were added.
        /// </summary>
        private readonly Dictionary<string, IProperty> _byName = new Dictionary<string, IProperty>(StringComparer.OrdinalIgnoreCase);

        internal event PropertyChangeEventHandler PropertyChange;
        internal event PropertyChangeEventHandler PropertyAdd;
        internal event PropertyChangeEventHandler PropertyRemove;

        /// <summary>
        /// Gets or sets whether adding, removing and changing properties raises no events (while loading from a server).
        /// </summary>
        public bool SuppressEvents { get; set; }

        /// <summary>
        /// Gets the property with the given name, or null if there is none.
        /// </summary>
        public IProperty this[string name]
        {
            get
            {
                IProperty property;
                return _byName.TryGetValue(name, out property) ? property : null;
            }
        }

        public bool Contains(string name)
        {
            return _byName.ContainsKey(name);
        }

        public void Add(IProperty property)
        {
            // The dictionary comes first: a duplicate name in any case, or a null name, throws
            // here before the list or subscriptions change.
            _byName.Add(property.Name, property);
            _properties.Add(property);
            // Subscribed even while events are suppressed; Raise checks SuppressEvents only when
            // an event fires.
            property.ValueChange += Property_ValueChange;
            Raise(PropertyAdd, property);
        }

        public void Remove(string name)
        {
            // The lookup ignores case; an unknown name does nothing and raises no event.
            IProperty property = this[name];
            if (property != null)
            {
                _byName.Remove(name);
                _properties.Remove(property);
                // Unsubscribe so later changes to a removed property are no longer reported.
                property.ValueChange -= Property_ValueChange;
                Raise(PropertyRemove, property);
            }
        }

        public IEnumerator<IProperty> GetEnumerator()
        {
            return _properties.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void Property_ValueChange(object source, PropertyChangeEventArgs e)
        {
            Raise(PropertyChange, e.Property);
        }

        private void Raise(PropertyChangeEventHandler handler, IProperty property)
        {
            // Events suppressed while SuppressEvents is set are dropped, never replayed later.
            if (handler != null && !SuppressEvents)
                handler(this, new PropertyChangeEventArgs(property));
        }
    }
}
