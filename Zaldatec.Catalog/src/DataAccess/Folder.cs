using System.Collections;

namespace Zaldatec.Catalog.DataAccess
{
    /// <summary>
    /// An element that holds other elements, keyed by name.
    /// </summary>
    public class Folder : Element, IFolder
    {
        /// <summary>
        /// Hashtable rather than a generic dictionary, because Elements promises a table that can
        /// be cloned.
        /// </summary>
        private readonly Hashtable _elements = new Hashtable();

        public Folder(string uri)
            : base(uri)
        {
        }

        /// <summary>
        /// Reads through the virtual Elements, so overriding Elements also changes Count.
        /// </summary>
        public int Count
        {
            get { return Elements.Count; }
        }

        /// <summary>
        /// Gets the elements of the folder (a Hashtable, so it can be cloned).
        /// </summary>
        public virtual IDictionary Elements
        {
            get { return _elements; }
        }
    }
}
