using System.Collections.Generic;
using System.Collections.Specialized;
using Zaldatec.Catalog.DataAccess;

namespace Zaldatec.Catalog.WebDAV
{
    /// <summary>
    /// Represents an WebDAV element, which further inherit the IElement from this library.
    /// </summary>
    public interface IWebDAVElement : IElement
    {
        /// <summary>
        /// Moves the WebDAV element to a new location.
        /// </summary>
        /// <param name="destination">Specifies the target destination.</param>
        void Move(IWebDAVFolder destination);

        /// <summary>
        /// Copies the current WebDAVElement to a new location.
        /// </summary>
        /// <param name="destination">Specifies the target destination.</param>
        void Copy(IWebDAVFolder destination);

        /// <summary>
        /// Renames the WebDAV element.
        /// </summary>
        /// <param name="newName">The new value for the DisplayName property, a.k.a name of the current WebDAV element.</param>
        void Rename(string newName);

        /// <summary>
        /// Deletes the WebDAV element.
        /// </summary>
        void Delete();

        /// <summary>
        /// List all supported methods and functionality of the WebDAV element.
        /// </summary>
        /// <returns></returns>
        NameValueCollection Capabilities();

        /// <summary>
        /// Save all changes to the remote server.
        /// </summary>
        /// <param name="onlyDirty">
        /// If true, changes will only be committed if the WebDAV element has been flagged as dirty, a.k.a. contains unsaved changes.
        /// Some extended WebDAV implementations expects this value to be true. 
        /// </param>
        void ForceFlush(bool onlyDirty);

        /// <summary>
        /// Displays whether the current WebDAV element is currently in progress of retrieving properties or not.
        /// </summary>
        bool RefreshInProgress { get; }
        /// <summary>
        /// Refresh all properties from the remote server.
        /// </summary>
        void Refresh();

        /// <summary>
        /// Load specific properties from the remote server.
        /// </summary>
        /// <param name="propertiesToLoad">List of properties to be loaded from the remote server.</param>
        void LoadProperties(params string[] propertiesToLoad);

        /// <summary>
        /// Displays whether the current WebDAV element are fully initialized or not.
        /// </summary>
        bool CompleteInitialization();

        /// <summary>
        /// Save specific properties back to the remote server.
        /// </summary>
        /// <param name="propertiesToLoad">List of properties that will be saved back to the remote server.</param>
        void RetrieveProperties(params string[] propertiesToLoad);
    }
}
