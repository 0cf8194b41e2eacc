/*
 * Wraps WebDAV operations for one connection. It builds XML request bodies for SEARCH, PROPFIND,
 * PROPPATCH and the batch copy, move and delete calls, sends them with the stored Credential, and
 * turns each DAV:response in the reply into an IElement or IFolder through the ObjectFactory.
 * ExtractElement and DecodeProperty turn returned property XML into typed Property objects, and
 * EncodeProperty and EncodeValue do the reverse for writes. Most calls send through the shared
 * webRequest while holding a lock on it. The batch calls also read webRequest.Responses inside
 * that lock, so the responses belong to their own request.
 */
namespace Zaldatec.Catalog.WebDAV
{
	using System;
	using System.Collections;
	using System.Collections.Specialized;
	using System.IO;
	using System.Xml;
	using System.Text;

	using Zaldatec.Catalog.DataAccess;

	public class WebDAVLayer
	{
		private Credential _Credential=null;
		private string _ConnectionGroup=null;
        /// <summary>
        /// Shared request object that most methods lock on while sending, so calls from several
        /// threads go through it one at a time.
        /// </summary>
        private WebRequest webRequest;

        private ObjectFactory _objectFactory = null;

        /// <summary>
        /// Numeric codes for notification kinds; Subscribe takes its notification type as a plain
        /// string, not as this enum.
        /// </summary>
        public enum SubscriptionNotifyType
        {
            NewMailOnly = 1,
            AnyDeletions = 2,
            AnyChanges = 3,
            AnyChangeExceptProperties = 4
        }

		public event StatusChangedEventHandler StatusChanged;

		/// <summary>
		/// Raised by Copy and Move before each item is sent, carrying the item and the percentage
		/// already done.
		/// </summary>
		protected void OnStatusChanged(StatusChangedEventArgs e)
		{
			if (StatusChanged != null)
				StatusChanged(this, e);
		}

		public Credential Credential
		{
			get
			{
				return this._Credential;
			}
			set
			{
				this._Credential = value;
			}
		}

        public ObjectFactory ObjectFactory
        {
            get {return _objectFactory;}
            set {_objectFactory=value;}
        }

        public string ConnectionGroup
		{
			get
			{
				return this._ConnectionGroup;
			}
			set
			{
                // Null is stored as an empty string, so later WebRequest objects built from this
                // group get a non-null value once it has been set.
                _ConnectionGroup = (value == null ? "" : value);
            }
		}

		/// <summary>
		/// The factory must be a WebDAVObjectFactory, or the cast throws; the Credential is taken
		/// from its Connection. ConnectionGroup is still unset here, so the shared request is built
		/// with a null group.
		/// </summary>
		public WebDAVLayer(ObjectFactory objectFactory)
		{
            webRequest=new WebRequest(ConnectionGroup);

            _objectFactory = objectFactory;
            this.Credential = ((WebDAVObjectFactory)objectFactory).Connection.Credential;
		}


        public WebDAVLayer(Connection connection) : this(new WebDAVObjectFactory(connection))
        {
        }




		/// <summary>
		/// Depth 0 asks only for the resource itself; the first response is returned, and an empty
		/// reply throws IndexOutOfRangeException.
		/// </summary>
		public IElement PropFind(string uri)
		{
			return this.PropFind(uri, 0)[0];
		}

		public IElement[] Search(string uri, string range, string conditions)
		{
			return this.Search(uri, range, conditions, null);
		}

		public IElement[] Search(string uri, string range, string conditions, params string[] propertiesToLoad)
		{
			return this.Search (uri, range, false, conditions, propertiesToLoad);
		}

		/// <summary>
		/// Builds a SQL-style query inside a DAV:searchrequest. For example, properties
		/// {"DAV:displayname","DAV:href"} with range "0-99" give SELECT
		/// "DAV:displayname","DAV:href" FROM SCOPE('SHALLOW TRAVERSAL OF "uri"') and a header
		/// Range: rows=0-99. With no properties the query selects *.
		/// </summary>
		public IElement[] Search(string uri, string range, bool deletedItems, string conditions, params string[] propertiesToLoad)
		{
			XmlDocument doc=new XmlDocument();
			doc.AppendChild(doc.CreateProcessingInstruction("xml", "version=\"1.0\""));
			doc.AppendChild(doc.CreateElement("a","searchrequest","DAV:"));
			doc.DocumentElement.AppendChild(doc.CreateElement("a","sql","DAV:"));

			XmlNamespaceManager ns;
			XmlNodeList nl;
			IElement[] result;
			int i;

            StringBuilder sb=new StringBuilder();
			NameValueCollection headers;

			if (propertiesToLoad!=null && propertiesToLoad.Length>0)
			{
				foreach (string prop in propertiesToLoad)
				{
					sb.Append("\"");
					sb.Append(prop);
					sb.Append("\",");
				}

				// Drops the comma left after the last quoted name.
				sb.Remove(sb.Length-1, 1);
			}
			else
				sb.Append("*");
			
			headers=new NameValueCollection();
			headers.Add("Range", "rows="+range);

			// deletedItems switches the scope from SHALLOW to SOFTDELETED traversal.
			string sql=string.Format("SELECT {0} FROM SCOPE('{1} TRAVERSAL OF \"{2}\"')", sb.ToString(), deletedItems ? "SOFTDELETED" : "SHALLOW", uri);
			if(conditions!="" && conditions!=null)
				sql+=" WHERE "+conditions;

			// The query goes in as a text node, so the XML writer escapes its quotes and angle
			// brackets.
			doc.DocumentElement.FirstChild.AppendChild(doc.CreateTextNode(sql));

			lock (webRequest)
			{
				doc=webRequest.Request(uri, "SEARCH", headers, doc, this.Credential);
			}

			ns=new XmlNamespaceManager(doc.NameTable);
			ns.AddNamespace("a", "DAV:");
			// Every DAV:response anywhere in the reply becomes one result, in document order.
			nl=doc.SelectNodes("//a:response", ns);
			result = new IElement[nl.Count];

			for(i=0;i<nl.Count;i++)
			{
				result[i]=this.ExtractElement((XmlElement)nl[i]);
			}

			return result;
		}

		public IElement[] PropFind(string uri, int depth)
		{
			{
				XmlDocument doc=new XmlDocument();
				doc.AppendChild(doc.CreateProcessingInstruction("xml", "version=\"1.0\""));
				doc.AppendChild(doc.CreateElement("a","propfind","DAV:"));
				doc.DocumentElement.AppendChild(doc.CreateElement("a","allprop", "DAV:"));
				// The second allprop is nested inside the DAV:allprop element, not placed beside
				// it.
				doc.DocumentElement.FirstChild.AppendChild(doc.CreateElement("e", "allprop", "http://schemas.microsoft.com/exchange/"));

				lock (webRequest)
				{
					doc=webRequest.Request(uri, "PROPFIND", doc, depth, this.Credential);
				}
						
				XmlNamespaceManager ns=new XmlNamespaceManager(doc.NameTable);
				ns.AddNamespace("a", "DAV:");

				XmlNodeList nl=doc.SelectNodes("//a:response", ns);
				IElement[] result = new IElement[nl.Count];

				for (int i=0; i<nl.Count; i++)
				{
					result[i] = this.ExtractElement((XmlElement)nl[i]);
				}
				return result;
			}
		}

		/// <summary>
		/// Needs a DAV:href child; without one, href is null and reading InnerText throws.
		/// </summary>
		public IElement ExtractElement(XmlElement node)
		{
			IElement item = null;
			XmlNamespaceManager ns=new XmlNamespaceManager(node.OwnerDocument.NameTable);
			ns.AddNamespace("a", "DAV:");

			XmlElement href = (XmlElement)node.SelectSingleNode("a:href", ns);

			string hrefString = href.InnerText;

            try
            {
                // The element is treated as a folder only when a 200 OK propstat holds an isfolder
                // value other than "0". A missing value, "0", or any exception while deciding
                // gives a plain element.
                href = (XmlElement)node.SelectSingleNode("a:propstat[a:status = 'HTTP/1.1 200 OK']/a:prop/a:isfolder", ns);
                if (href == null)
                {
                    item = _objectFactory.CreateElement(hrefString);
                }
                else
                {
                    if (href.InnerText == "0")
                    {
                        item = _objectFactory.CreateElement(hrefString);
                    }
                    else
                    {
                        item = _objectFactory.CreateFolder(hrefString);
                    }
                }
            }
            catch {item=_objectFactory.CreateElement(hrefString);}

            // Only properties under a 200 OK propstat are read; properties the server reported
            // with other statuses are skipped.
            XmlNodeList nl = node.SelectNodes("a:propstat[a:status = 'HTTP/1.1 200 OK']/a:prop/*", ns);

            // Events are held back while the properties are filled, and the finally block turns
            // them back on even if DecodeProperty throws.
            item.Properties.SuppressEvents = true;
            try
            {
                foreach (XmlElement propnode in nl)
                {
                    IProperty p = DecodeProperty(propnode);
                    item.Properties.Add(p);
                }
            }
            finally
            {
                item.Properties.SuppressEvents = false;
            }

            return item;
		}

		/// <summary>
		/// Each name is split at its last '/', ':' or '#'. "DAV:displayname" becomes element
		/// displayname in namespace "DAV:", while "urn:x#y" becomes y in namespace "urn:x#", with
		/// the '#' kept. The reply is returned without parsing.
		/// </summary>
		public XmlDocument PropFindRaw(string uri, params string[] propertiesToLoad)
		{
			XmlDocument doc=new XmlDocument();
			doc.AppendChild(doc.CreateProcessingInstruction("xml", "version=\"1.0\""));
			doc.AppendChild(doc.CreateElement("a","propfind","DAV:"));
			doc.DocumentElement.AppendChild(doc.CreateElement("a","prop", "DAV:"));

			foreach (string prop in propertiesToLoad)
			{
				string xmlns=prop.Substring(0,prop.LastIndexOfAny(new char[]{'/', ':', '#'})+1);
				string name=prop.Substring(prop.LastIndexOfAny(new char[]{'/', ':', '#'})+1);
				XmlElement e=doc.CreateElement(name, xmlns);
				
				doc.DocumentElement.FirstChild.AppendChild(e);
			}

			lock (webRequest)
			{
				doc=webRequest.Request(uri, "PROPFIND", doc, 0, this.Credential);
			}
			return doc;
		}

		/// <summary>
		/// Only the first DAV:response in the reply is turned into an element.
		/// </summary>
		public IElement PropFind(string uri, params string[] propertiesToLoad)
		{
			XmlDocument doc=PropFindRaw(uri, propertiesToLoad);									
			XmlElement node;
			XmlNamespaceManager ns=new XmlNamespaceManager(doc.NameTable);
			ns.AddNamespace("a", "DAV:");

			node =(XmlElement)doc.SelectSingleNode("//a:response", ns);
			return ExtractElement(node);
		}

		public IElement[] PropFind(string[] uri)
		{
			return null;
		}

		public IElement[] PropFind(string[] uri, params string[] propertiesToLoad)
		{
			return null;
		}
		
		/// <summary>
		/// Returns the empty a:prop element inside a:set inside a:propertyupdate. Callers append
		/// property nodes to it and pass it to SendPropPatchRequest, which sends its whole owner
		/// document.
		/// </summary>
		public XmlElement PreparePropPatchRequest()
		{
			XmlDocument doc=new XmlDocument();

			doc.AppendChild(doc.CreateProcessingInstruction("xml", "version=\"1.0\""));
			doc.AppendChild(doc.CreateElement("a","propertyupdate","DAV:"));
			doc.DocumentElement.AppendChild(doc.CreateElement("a","set", "DAV:"));
			XmlElement e=doc.CreateElement("a","prop", "DAV:");
			
			return (XmlElement)doc.DocumentElement.FirstChild.AppendChild(e);

		}

		public XmlDocument SendPropPatchRequest(IElement element, XmlElement node)
		{
			XmlDocument result;
			lock (webRequest)
			{
				result=webRequest.Request(element.Uri, "PROPPATCH", node.OwnerDocument, this.Credential);
			}
			return result;


		}


		/// <summary>
		/// With onlyDirty false, every property is sent and a request always goes out. With
		/// onlyDirty true and nothing changed, no request is sent. Afterwards every property's
		/// changed flag is cleared; if the request throws, that loop is never reached and the flags
		/// stay set.
		/// </summary>
		public void PropPatch(IElement element, bool onlyDirty)
		{
			XmlElement node = PreparePropPatchRequest();

			int propCount=0;
			foreach (Property property in element.Properties)
			{
				if (property.Changed || !onlyDirty)
				{
					node.AppendChild(EncodeProperty(property, node.OwnerDocument));
					propCount++;
				}
			}

			if (!onlyDirty || propCount>0)
				SendPropPatchRequest(element, node);

			foreach (Property property in element.Properties)
			{
				property.ResetChangedFlag();
			}	
		}

		/// <summary>
		/// source[i] is copied to dest[i], so dest needs at least as many entries as source. The
		/// result holds the per-target responses.
		/// </summary>
		public Response[] BCopy(string uri, string[] source, string[] dest)
		{
			XmlDocument doc=new XmlDocument();
			doc.AppendChild(doc.CreateXmlDeclaration("1.0", null, null));
			doc.AppendChild(doc.CreateElement("a","copy","DAV:"));

			XmlElement elem;
			XmlElement node;
			for(int i=0; i<source.Length; i++)
			{
				node = doc.CreateElement("a","target","DAV:");
				elem = doc.CreateElement("a","href","DAV:");
				elem.InnerText=source[i];
				node.AppendChild(elem);
				elem = doc.CreateElement("a","dest","DAV:");
				elem.InnerText=dest[i];
				node.AppendChild(elem);
				
				doc.DocumentElement.AppendChild(node);
			}
						
			NameValueCollection headers=new NameValueCollection();
			headers.Add("Translate","f");
			Response[] result;
			lock (webRequest)
			{
				webRequest.Request(uri, "BCOPY", headers, doc, this.Credential);
				// Responses is read while the lock is still held, so it belongs to this BCOPY
				// request.
				result=webRequest.Responses;
			}
			return result;

		}

		/// <summary>
		/// Builds the same target/href/dest pairs as BCopy, under a DAV:move root.
		/// </summary>
		public Response[] BMove(string uri, string[] source, string[] dest)
		{
			XmlDocument doc=new XmlDocument();
			doc.AppendChild(doc.CreateXmlDeclaration("1.0", null, null));
			doc.AppendChild(doc.CreateElement("a","move","DAV:"));

			XmlElement elem;
			XmlElement node;
			for(int i=0; i<source.Length; i++)
			{
				node = doc.CreateElement("a","target","DAV:");
				elem = doc.CreateElement("a","href","DAV:");
				elem.InnerText=source[i];
				node.AppendChild(elem);
				elem = doc.CreateElement("a","dest","DAV:");
				elem.InnerText=dest[i];
				node.AppendChild(elem);
				
				doc.DocumentElement.AppendChild(node);
			}
						
			NameValueCollection headers=new NameValueCollection();
			headers.Add("Translate","f");
			Response[] result;
			lock (webRequest)
			{
				webRequest.Request(uri, "BMOVE", headers, doc, this.Credential);	
				result=webRequest.Responses;
			}
			
			return result;
		}

		/// <summary>
		/// Each entry becomes one target href under a DAV:delete root; one request deletes them
		/// all.
		/// </summary>
		public Response[] BDelete(string uri, string[] elements)
		{			
			XmlDocument doc=new XmlDocument();
			doc.AppendChild(doc.CreateXmlDeclaration("1.0", "UTF-8", null));
			doc.AppendChild(doc.CreateElement("a","delete","DAV:"));

			XmlElement elem;
			XmlElement node;
			for(int i=0; i<elements.Length; i++)
			{
				node = doc.CreateElement("a","target","DAV:");
				elem = doc.CreateElement("a","href","DAV:");
				elem.InnerText=elements[i];
				node.AppendChild(elem);

				doc.DocumentElement.AppendChild(node);
			}
						
			NameValueCollection headers=new NameValueCollection();
			headers.Add("Translate","f");
			Response[] result;
			lock (webRequest)
			{
				webRequest.Request(uri, "BDELETE", headers, doc, this.Credential);
				result=webRequest.Responses;
			}
			return result;
		}

		/// <summary>
		/// Each item keeps its DAV:displayname under the destination, so that property must already
		/// be loaded or the indexer lookup fails. Progress is reported before each send: with 4
		/// items it is 0, 25, 50, 75, and 100 is never raised. An empty array sends nothing.
		/// </summary>
		public void Copy(IWebDAVFolder destination, params IWebDAVElement[] items)
		{
			NameValueCollection headers = new NameValueCollection();
			headers.Add("Overwrite","F");         // disable overwrite
			headers.Add("allow-rename", "t");     // rename the element on name clashes
			headers.Add("translate","F");         // disable translation (needed for SMB only)
			
			int processed=0;

			lock (webRequest)
			{
				foreach (IWebDAVElement elem in items)
				{
					// Set replaces the Destination header from the previous item instead of adding
					// a second value.
					headers.Set("Destination", destination.Uri+"/"+(string)elem.Properties[@"DAV:displayname"].Value);
					OnStatusChanged(new StatusChangedEventArgs(elem, processed*100/items.Length));
					webRequest.Request(elem.Uri, "COPY", headers, this.Credential);
					processed++;
				}
			}
		}

		/// <summary>
		/// The last path segment is replaced: ".../x/old" is moved to ".../x/newName". A Uri with
		/// no '/' makes LastIndexOf return -1, and Substring then throws.
		/// </summary>
		public void Rename(IWebDAVElement element, string newName)
		{
			string baseUri=element.Uri;
			baseUri=baseUri.Substring(0,baseUri.LastIndexOf("/"));

			NameValueCollection headers = new NameValueCollection();
			headers.Add("Overwrite","f");         // disable overwrite
			headers.Add("Destination", baseUri+"/"+newName);

			lock (webRequest)
			{
				   webRequest.Request(element.Uri, "MOVE", headers, this.Credential);
			}
		}


		/// <summary>
		/// Same destination rule and progress reporting as Copy, but an existing target is
		/// overwritten.
		/// </summary>
		public void Move(IWebDAVFolder destination, params IWebDAVElement[] items)
		{
			NameValueCollection headers = new NameValueCollection();
			headers.Add("Overwrite","t");         // enable overwrite

			int processed=0;

			lock (webRequest)
			{
				foreach (IWebDAVElement element in items )
				{
					headers.Set("Destination", destination.Uri+"/"+(string)element.Properties[@"DAV:displayname"].Value);
					OnStatusChanged(new StatusChangedEventArgs(element, processed*100/items.Length));
					webRequest.Request(element.Uri, "MOVE", headers, this.Credential);
					processed++;
				}
			}
		}

		/// <summary>
		/// Sends one DELETE per element, in order; an exception stops the remaining deletes.
		/// </summary>
		public void Delete(params IElement[] elements)
		{
            webRequest = new WebRequest(_ConnectionGroup);

			foreach (IElement element in elements)
			{
				webRequest.Request(element.Uri, "DELETE", this.Credential);
			}
		}

		public IFolder MkCol(IElement element, string name)
		{
			return MkCol(element.Uri, name);
		}

		/// <summary>
		/// A trailing '/' is added if missing, so "base" and "base/" both give "base/name". The new
		/// collection is read back with a depth-0 PropFind; the cast to IFolder fails if the server
		/// did not report it as a folder.
		/// </summary>
		public IFolder MkCol(string baseUri, string name)
		{
			if (!baseUri.EndsWith("/"))
				baseUri+="/";
			
			MkCol(baseUri+name);

			return (IFolder)PropFind(baseUri+name);
		}

		public void MkCol(string uri)
		{
			{
				WebRequest r=new WebRequest(_ConnectionGroup);

				r.Request(uri, "MKCOL", this.Credential);
			}
		}

		/// <summary>
		/// The properties are sent as a propertyupdate body with the MKCOL request, so the
		/// collection is created with them set.
		/// </summary>
		public void MkCol(string uri, IProperty[] properties)
		{
			{
				WebRequest r=new WebRequest(_ConnectionGroup);

				XmlElement node;
				node=this.PreparePropPatchRequest();
				foreach (IProperty p in properties)
				{
					node.AppendChild(EncodeProperty(p, node.OwnerDocument));
				}

				r.Request(uri, "MKCOL", node.OwnerDocument, this.Credential);
			}
		}

		/// <summary>
		/// The "mv." prefix is stripped so each value of a multi-valued property is decoded as its
		/// base type. dateTime.tz is read as UTC, r4 and float become Single, fixed.14.4 becomes
		/// Double, and any unknown type stays a string.
		/// </summary>
		private static object DecodeValue(string value, string datatype)
		{
			if(datatype.StartsWith("mv."))
				datatype=datatype.Substring(3);

			switch (datatype)
			{
				case "boolean":
					return XmlConvert.ToBoolean(value);
				case "dateTime.tz":
					return XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.Utc);
				case "i2":
					return XmlConvert.ToInt16(value);
				case "int":
					return XmlConvert.ToInt32(value);
				case "i8":
					return XmlConvert.ToInt64(value);
				case "r4":
					return XmlConvert.ToSingle(value);
				case "fixed.14.4":
					return XmlConvert.ToDouble(value);
				case "float":
					return XmlConvert.ToSingle(value);
				case "uuid":
					return XmlConvert.ToGuid(value);
				case "bin.base64":
					return Convert.FromBase64String(value);
				default:
					return value;
			}
		}

		/// <summary>
		/// Types are matched by substring, so "mv.boolean" is handled like "boolean". Booleans
		/// become "1" or "0", and dates are written with their offset via zzz. Other values use
		/// ToString, so number formats follow the current culture. A null value throws at GetType.
		/// </summary>
		private static string EncodeValue(object value, string dataType)
		{
			string result=null;

			Type t=value.GetType();

			if (dataType.IndexOf("boolean")!=-1)
			{
				result = (bool)value ? "1" : "0";
			}
			else if (dataType.IndexOf("bin.base64") != -1)
			{
				result = Convert.ToBase64String((byte[])value);
			}
			else if (dataType.IndexOf("datetime.tz", StringComparison.OrdinalIgnoreCase) != -1)
			{
				result = ((DateTime)value).ToString("yyyy-MM-ddTHH:mm:sszzz");
			}
			else
			{
				result=value.ToString();
			}
			return result;
		}

		/// <summary>
		/// The data type comes from the dt attribute in the type namespace. If no prefix is
		/// declared for that namespace, the lookup finds no attribute and the type defaults to
		/// "string".
		/// </summary>
		public static IProperty DecodeProperty(XmlNode node)
		{
			XmlDocument doc = node.OwnerDocument;
			string dataType;

			// grab the datatype
			string prefix = node.GetPrefixOfNamespace("urn:uuid:c2f41010-65b3-11d1-a29f-00aa00c14882/");
			XmlAttribute attribute = node.Attributes[prefix+":dt"];

			if (attribute==null) dataType="string";
			else dataType = attribute.Value;

			// decode the value
			object value;
			// For multi-valued types, only child nodes in the "xml:" namespace are taken, each
			// decoded on its own into an ArrayList.
			if(dataType.StartsWith("mv"))
			{
				ArrayList l=new ArrayList();
				foreach (XmlNode n in node.ChildNodes)
				{
					if (n.NamespaceURI=="xml:")
					{
						l.Add(DecodeValue(n.InnerText, dataType));
					}
				}
				value=l;
			}
			else
			{
				value=DecodeValue(node.InnerText, dataType);
			}

			// check if the xmlns is terminated by a '/' or ':'. If not, 
			// it must be using the '#' construct
			string propName = node.NamespaceURI;
			if(!propName.EndsWith("/") && !propName.EndsWith(":"))
				propName += "#";


			// Example: namespace "DAV:" with local name "displayname" gives "DAV:displayname",
			// while namespace "urn:x" with local name "y" gives "urn:x#y".
			return new Property(propName+node.LocalName, dataType, value);
		}

		/// <summary>
		/// The inverse of DecodeProperty. The name is split at its last '/', ':' or '#', and a
		/// trailing '#' is removed from the namespace, so "urn:x#y" becomes element y in namespace
		/// "urn:x". A multi-valued property must hold an ArrayList, written as one v element per
		/// value.
		/// </summary>
		public static XmlNode EncodeProperty(IProperty property, XmlDocument doc)
		{
			XmlElement node;
			XmlElement child;

			lock (doc)
			{
				string xmlns;
				string name;
				xmlns=property.Name.Substring(0,property.Name.LastIndexOfAny(new char[]{'/', ':', '#'})+1);
				
				if(xmlns.EndsWith("#"))
					xmlns=xmlns.Substring(0,xmlns.Length-1);

				name=property.Name.Substring(property.Name.LastIndexOfAny(new char[]{'/', ':', '#'})+1);

				node = doc.CreateElement(name, xmlns);
			}

			if(property.DataType.StartsWith("mv"))
			{
				foreach (object o in (ArrayList)property.Value)
				{
					child=doc.CreateElement("v", "xml:");
					child.InnerText=EncodeValue(o, property.DataType);
					node.AppendChild(child);
				}
			}
			else
			{
				node.InnerText=EncodeValue(property.Value, property.DataType);
			}

			// The full data type, including any "mv." prefix, is written back as the dt attribute
			// so the server can read the value's type.
			node.SetAttribute("dt","urn:uuid:c2f41010-65b3-11d1-a29f-00aa00c14882/", property.DataType);
			return node;
		}

		/// <summary>
		/// Uses its own request object instead of the shared one, and returns the reply document
		/// unchanged.
		/// </summary>
		public XmlDocument X_MS_EnumAtts(IWebDAVElement element)
		{
			XmlDocument result;
			WebRequest r=new WebRequest(_ConnectionGroup);
			lock (r)
			{
				result=r.Request(element.Uri, "X-MS-ENUMATTS", this.Credential);
			}
			return result;
		}

		/// <summary>
		/// Copies the response body into the caller's stream in 64 KB chunks; the caller's stream
		/// is neither rewound nor closed.
		/// </summary>
		public void Get(string uri, Stream stream)
		{
			byte[] buffer=new byte[65536];
			int len;
			
			System.Net.HttpWebRequest request=WebRequest.GetRequestObject(uri, "GET", ConnectionGroup, this.Credential);
			request.Headers.Add("Translate","f");			
			
			using (System.Net.WebResponse response=request.GetResponse())
			using (Stream responseStream=response.GetResponseStream())
				while((len=responseStream.Read(buffer, 0, 65536))>0)
					stream.Write(buffer, 0, len);
		}

		/// <summary>
		/// Content-Length is the sum of the streams' Length values, but each stream is read from
		/// its current position. Each stream therefore has to be seekable and positioned at its
		/// start. The response is closed without being read.
		/// </summary>
		public void Post(string uri, string contentType, params Stream[] streams)
		{
			byte[] buffer=new byte[65536];
			int len;

			System.Net.HttpWebRequest request=WebRequest.GetRequestObject(uri,"POST",ConnectionGroup,Credential);
			request.ContentType=contentType;

			Stream requestStream;

			long length=0;
			foreach (Stream s in streams)
				length+=s.Length;

			request.ContentLength=length;

			using (requestStream=request.GetRequestStream())
				foreach (Stream s in streams)
					while((len=s.Read(buffer, 0, 65536))>0)
						requestStream.Write(buffer, 0, len);

			request.GetResponse().Close();
		}

		public NameValueCollection Options(string uri)
		{
			NameValueCollection headers = new NameValueCollection();
			WebRequest request=new WebRequest(ConnectionGroup);
			// The empty collection is passed as the response-header target, so the server's
			// OPTIONS headers are what this method returns.
			request.Request(uri, "OPTIONS", (NameValueCollection)null, (XmlDocument)null, headers, this.Credential);
			return headers;
		}

		/// <summary>
		/// The same collection carries the request headers and receives the response headers, and
		/// the new Subscription-id is read from it afterwards. NameValueCollection keys ignore case
		/// by default.
		/// </summary>
		public string Subscribe(string uri, string notificationType, int depth, string callback, int lifeTime)
		{
			NameValueCollection headers=new NameValueCollection();
			headers.Add("Notification-type", notificationType);
			headers.Add("Depth", depth.ToString());
			headers.Add("Subscription-lifetime", lifeTime.ToString());
			headers.Add("Call-Back", callback);
			lock (webRequest)
			{
				webRequest.Request(uri, "SUBSCRIBE", headers, (XmlDocument)null, headers, Credential);
			}
			return headers["Subscription-id"];

		}

		public void UnSubscribe(string uri, string subscriptionId)
		{
			NameValueCollection headers=new NameValueCollection();
			headers.Add("Subscription-ID", subscriptionId);
			lock (webRequest)
			{
				webRequest.Request(uri, "UNSUBSCRIBE", headers, this.Credential);
			}
		}

		public string[] Poll(string uri, params string[] subscriptionIds)
		{
			NameValueCollection headers=new NameValueCollection();
			// Ids are sent as one comma-joined header; {"a","b"} gives "a,b".
			headers.Add("Subscription-ID", String.Join(",", subscriptionIds));
			XmlDocument doc;
			lock (webRequest)
			{
				doc=webRequest.Request(uri, "POLL", headers, this._Credential);
			}

			XmlNamespaceManager ns=new XmlNamespaceManager(doc.CreateNavigator().NameTable);
			ns.AddNamespace("b", "http://schemas.microsoft.com/Exchange/");
			ns.AddNamespace("a", "DAV:");

			// Selects the li entries of each subscriptionID whose parent's parent has a DAV:status
			// of 200 OK, then returns their text.
			XmlNodeList nl = doc.SelectNodes("//b:subscriptionID/li[parent::*/parent::*/a:status[(.='HTTP/1.1 200 OK')]]", ns);
			string[] result=new string[nl.Count];
			for(int i=0; i<result.Length; i++)
			{
				result[i]=nl[i].InnerText;
			}			
			return result;
		}
	}
}
