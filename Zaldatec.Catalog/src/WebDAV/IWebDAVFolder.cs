using System;
using System.Collections.Generic;
using Zaldatec.Catalog.DataAccess;

namespace Zaldatec.Catalog.WebDAV
{
    #region Dlegates
    /// <summary>
    /// Implements the EventHandler for when the status of a WebDAV collection has changed.
    /// </summary>
    /// <remarks>This delegate is implemented in the IWebDAVFolder interface.</remarks>
    public delegate void StatusChangedEventHandler(object sender, StatusChangedEventArgs e);
    #endregion

    /// <summary>
    /// A WebDAV collection is essentially an IElement with a bundled IDictionary collection to server up to IElement members.
    /// In this case, a WebDAV collection should also have the functionality to retrieve all elements on the remote server.
    /// </summary>
    public interface IWebDAVFolder : IWebDAVElement, IElement, IFolder
    {
        /// <summary>
        /// Occurs when the status of the WebDAV collection has changed.
        /// </summary>
        event StatusChangedEventHandler StatusChanged;
        #region Methods
        /// <summary>
        /// Move one or more IElement to a new location. Folders should be able to be moved too.
        /// </summary>
        /// <param name="destination">Specifies the target destination for the operation.</param>
        /// <param name="elements">A list of IElements to move. Any containers (folders) will be moved as well.</param>
        /// <remarks>None of the elements to be moved are allowed to have been disposed. Beware of this.</remarks>
        void Move(IWebDAVFolder destination, params IWebDAVElement[] elements);

        /// <summary>
        /// Copy one or more IElement to a new location. Folders should be supported as well depending on the implementation.
        /// </summary>
        /// <param name="destination">Specifies the target destination for the operation.</param>
        /// <param name="elements">A list of IElements to copy. Any containers (folders) will be copied as well.</param>
        /// <remarks>None of the elements to be copied are allowed to have been disposed. Beware of this.</remarks>
        void Copy(IWebDAVFolder destination, params IWebDAVElement[] elements);

        /// <summary>
        /// Delete one or more IElement.
        /// </summary>
        /// <param name="elements">A list of IElements to delete. Any containers (folders) will be deleted too depending on the implementation.</param>
        /// <remarks>None of the elements to be deleted are allowed to have been disposed. Beware of this.</remarks>
        void Delete(params IWebDAVElement[] elements);

        /// <summary>
        /// Any WebDAV collection should have some sort of search functionality supported by the remote WebDAV server.
        /// </summary>
        /// <param name="conditions">Specifies a string to query for within this WebDAV collection.</param>
        /// <param name="propertiesToLoad">Returns only the specified properties (array of string data type) from the searching result.</param>
        /// <returns></returns>
        IWebDAVElement[] Search(string conditions, params string[] propertiesToLoad);

        #endregion
    }
}
