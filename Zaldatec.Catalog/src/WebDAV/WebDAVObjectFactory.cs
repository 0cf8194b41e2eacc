/*
 * Creates the objects that WebDAVLayer.ExtractElement returns: each URI becomes a WebDAVElement or
 * WebDAVFolder bound to this factory's Connection and marked InitializationStatus.Part.
 */
using Zaldatec.Catalog.DataAccess;

namespace Zaldatec.Catalog.WebDAV
{
	public class WebDAVObjectFactory : ObjectFactory
	{
		private Connection _connection=null;
		
		public WebDAVObjectFactory(Connection connection)
		{
			this._connection=connection;
		}

		public Connection Connection
		{
			get {return this._connection;}
		}

		public override IElement CreateElement(string uri)
		{
			return new WebDAVElement(uri, _connection, InitializationStatus.Part);
		}

		public override IFolder CreateFolder(string uri)
		{
			return new WebDAVFolder(uri, this._connection, InitializationStatus.Part);
		}
	}
}
