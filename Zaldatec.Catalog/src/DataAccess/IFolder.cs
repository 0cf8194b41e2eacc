using System.Collections.Generic;
using System.Collections;

namespace Zaldatec.Catalog.DataAccess
{
    /// <summary>
    /// Represents an abstraction of a hierarchical container of other elements.
    /// </summary>
    public interface IFolder : IElement
    {
        /// <summary>
        /// Gets the number of elements that are members of the IDictionary.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Returns an IDictionary interface to the collection of elements in the folder.
        /// </summary>
        IDictionary Elements { get; }

    }
}
