namespace Zaldatec.Catalog.WebDAV
{
    #region Enumerators
    /// <summary>
    /// Indicates what kind of load has been performed on a server object.
    /// </summary>
    /// <remarks>Proxy classes such as User, Group and others in the Domino package have an internal flag for this.</remarks>
    public enum InitializationStatus
    {
        /// <summary>
        /// None of the metadata for the element has been read yet.
        /// </summary>
        None = 0,

        /// <summary>
        /// Only partial metadata has been read to resolve the object type.
        /// </summary>
        Part = 1,

        /// <summary>
        /// A full metadata load has been performed on the element (the metadata may still be out-of-sync with the directory).
        /// </summary>
        Full = 2
    }
    #endregion
}
