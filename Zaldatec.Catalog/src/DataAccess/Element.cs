/*
 * Holds an element's URI and its property collection, and passes on the collection's add, remove
 * and value-change events with the element as sender, so listeners subscribe once on the element.
 * Deleted and Renamed fire only when a subclass calls OnDeleted or OnRenamed. Every On... method
 * is virtual, so a subclass can act before listeners see the event.
 */
using System;

namespace Zaldatec.Catalog.DataAccess
{
    /// <summary>
    /// An element at a URI with a collection of properties; passes the collection's events on as its own.
    /// </summary>
    public class Element : IElement
    {
        protected string _Uri;
        /// <summary>
        /// Created with the element and never reassigned, so the handlers wired in the constructor
        /// stay attached as long as the element lives.
        /// </summary>
        private readonly PropertyCollection _properties = new PropertyCollection();

        public event EventHandler Deleted;
        public event ElementRenamedEventHandler Renamed;
        public event PropertyChangeEventHandler PropertyChange;
        public event PropertyChangeEventHandler PropertyAdd;
        public event PropertyChangeEventHandler PropertyRemove;

        public Element(string uri)
        {
            _Uri = uri;
            // The lambdas drop the collection as sender and OnPropertyChange sends this element
            // instead; events the collection suppresses never get here.
            _properties.PropertyChange += (source, e) => OnPropertyChange(e);
            _properties.PropertyAdd += (source, e) => OnPropertyAdd(e);
            _properties.PropertyRemove += (source, e) => OnPropertyRemove(e);
        }

        public virtual PropertyCollection Properties
        {
            get { return _properties; }
        }

        public string Uri
        {
            get { return _Uri; }
        }

        protected virtual void OnDeleted()
        {
            if (Deleted != null)
                Deleted(this, EventArgs.Empty);
        }

        protected virtual void OnRenamed(ElementRenamedEventArgs e)
        {
            if (Renamed != null)
                Renamed(this, e);
        }

        protected virtual void OnPropertyChange(PropertyChangeEventArgs e)
        {
            if (PropertyChange != null)
                PropertyChange(this, e);
        }

        protected virtual void OnPropertyAdd(PropertyChangeEventArgs e)
        {
            if (PropertyAdd != null)
                PropertyAdd(this, e);
        }

        protected virtual void OnPropertyRemove(PropertyChangeEventArgs e)
        {
            if (PropertyRemove != null)
                PropertyRemove(this, e);
        }
    }
}
