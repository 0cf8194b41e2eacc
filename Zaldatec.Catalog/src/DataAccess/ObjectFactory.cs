namespace Zaldatec.Catalog.DataAccess
{
    /// <summary>
    /// Creates the elements and folders a data layer reads from its server.
    /// </summary>
    public abstract class ObjectFactory
    {
        /// <summary>
        /// Subclasses choose the concrete type created for a URI read from the server.
        /// </summary>
        public abstract IElement CreateElement(string uri);

        public abstract IFolder CreateFolder(string uri);
    }
}
