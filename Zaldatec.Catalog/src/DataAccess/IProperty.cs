using System;

namespace Zaldatec.Catalog.DataAccess
{
    #region Delegates
    /// <summary>
    /// Implements EventHandler for when the value of a property is changing.
    /// </summary>
    /// <remarks>This delegate is implemented in the IProperty interface.</remarks>
    public delegate void PropertyChangeEventHandler(object source, PropertyChangeEventArgs e);

    /// <summary>
    /// Implements EventHandler for when the value of a property has changed.
    /// </summary>
    /// <remarks>This delegate is implemented in the IProperty interface.</remarks>
    public delegate void PropertyChangedEventHandler(object source, PropertyChangedEventArgs e);
    #endregion

    /// <summary>
    /// Abstracts the properties of a folder element.
    /// </summary>
    /// <remarks>None of these properties will give any guarantees that the metadata is up-to-date: to figure out if there
    /// is an actual connection to the directory server and if metadata can be retrieved, perform an action on the element
    /// and check the event arguments for the return status.</remarks>
    public interface IProperty
    {
        /// <summary>
        /// Indicate that the value of a property has changed.
        /// </summary>
        event PropertyChangeEventHandler ValueChange;

        /// <summary>
        /// Only a getter, so callers can read this flag but never reset it through IProperty. Value
        /// keeps its setter even when ReadOnly is true; the interface itself does not block such an
        /// assignment.
        /// </summary>
        bool Changed { get; }

        /// <summary>
        /// Name of the property.
        /// </summary>
        string Name { get;}

        /// <summary>
        /// The DataType of the Value object. Use with Convert.Val() to make sure that the value is valid for your intended use.
        /// </summary>
        string DataType { get; }

        /// <summary>
        /// Value of the property.
        /// </summary>
        object Value { get; set; }

        /// <summary>
        /// Gets a value indicating whether the property is read-only or not.
        /// </summary>
        bool ReadOnly { get; }

    }
}
