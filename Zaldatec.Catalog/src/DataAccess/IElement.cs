using System;

namespace Zaldatec.Catalog.DataAccess
{
    #region Delegates
    /// <summary>
    /// Implements EventHandler for when an element has been renamed.
    /// </summary>
    /// <remarks>This delegate is implemented in the IElement interface.</remarks>
    public delegate void ElementRenamedEventHandler(object sender, ElementRenamedEventArgs e);
    #endregion

    /// <summary>
    /// Represents elements that can exist in folders (instances of the Folder class).
    /// </summary>
    public interface IElement
    {
        /// <summary>
        /// Indicates that an element is flagged for deletion.
        /// </summary>
        event EventHandler Deleted;

        /// <summary>
        /// Indicates that an element is flagged for renaming.
        /// </summary>
        event ElementRenamedEventHandler Renamed;

        /// <summary>
        /// Indicates that the value of a property is changing.
        /// </summary>
        event PropertyChangeEventHandler PropertyChange;

        /// <summary>
        /// Indicates that a property is flagged for creation.
        /// </summary>
        event PropertyChangeEventHandler PropertyAdd;

        /// <summary>
        /// Indicates that a property is flagged for removal.
        /// </summary>
        event PropertyChangeEventHandler PropertyRemove;

        /// <summary>
        /// Gets the properties collection for the element.
        /// </summary>
        PropertyCollection Properties { get; }

        /// <summary>
        /// Gets the URI address for the element.
        /// </summary>
        string Uri  {get;}

    }
}
