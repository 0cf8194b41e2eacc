/*
 * Represents a WebDAV collection as a Folder whose child elements are kept in a dictionary keyed
 * by the lowercase last segment of each child's Uri. Refresh re-reads the folder's own properties
 * and, once the folder is fully initialized, pages through a server search 50 entries at a time,
 * merging new children, updating known ones and dropping those no longer returned. Child Deleted
 * and Renamed events keep the dictionary keys in step, and layer status events are forwarded
 * through StatusChanged as progress. The Properties and Elements getters call Initialize, and the
 * _RefreshInProgress flag stops the resulting nested refreshes.
 */
using System.Collections;
using System.Collections.Specialized;
using System;
using Zaldatec.Catalog.DataAccess;

namespace Zaldatec.Catalog.WebDAV
{
	public class WebDAVFolder : Folder, IWebDAVFolder
	{
		#region Overall functionality

		public event StatusChangedEventHandler StatusChanged;
		protected WebDAVLayer webDAVLayer;
		Utilities utilities;
		/// <summary>
		/// None triggers a refresh on each Properties or Elements read; only Full makes Refresh
		/// enumerate children.
		/// </summary>
		InitializationStatus _initializationStatus;
		bool _RefreshInProgress;

		public virtual bool RefreshInProgress
		{
			get { return _RefreshInProgress; }
		}

		protected override void OnPropertyAdd(DataAccess.PropertyChangeEventArgs e)
		{
			base.OnPropertyAdd(e);
			utilities.HandlePropertyAdd(e, _initializationStatus);
		}

		public void ForceFlush(bool onlyDirty)
		{
			utilities.ForceFlush(onlyDirty);
		}

		public NameValueCollection Capabilities()
		{
			return utilities.Capabilities(this.Uri);
		}

        protected override void OnPropertyChange(DataAccess.PropertyChangeEventArgs e)
        {
            base.OnPropertyChange(e);
            utilities.HandlePropertyChange(e, _initializationStatus);
            if (e.Property.Name == "DAV:displayname")
            {
                Refresh();
                string oldName = this.Uri.Substring(Uri.LastIndexOf("/") + 1);
                _Uri = (string)this.Properties["DAV:href"].Value;

                OnRenamed(new ElementRenamedEventArgs(oldName));
            }
        }
		public WebDAVFolder(string uri, Connection connection)
			: this(uri, connection, InitializationStatus.None)
		{
		}
		protected internal WebDAVFolder(string uri, Connection connection, InitializationStatus initializationStatus)
			: base(uri)
		{
			_RefreshInProgress = false;
			webDAVLayer = new WebDAVLayer(new WebDAVObjectFactory(connection));
			webDAVLayer.Credential = connection.Credential;
			webDAVLayer.ConnectionGroup = connection.GetHashCode().ToString();

			utilities = new Utilities(this, webDAVLayer);
			_initializationStatus = initializationStatus;
		}

		#region Element members

		public virtual void Rename(string newName)
		{
			utilities.Rename(newName);
		}

		protected internal virtual void Initialize()
		{
			if (_initializationStatus == InitializationStatus.None)
			{
				Refresh();
			}
		}

		public void Remove()
		{
			utilities.Remove();
            OnDeleted();
		}
		#endregion

		#region Folder members

		public void Remove(params DataAccess.IElement[] elements)
		{
			// The server delete happens first; local keys are removed only if it returns without
			// throwing.
			lock (webDAVLayer)
			{
				webDAVLayer.Delete(elements);
			}
			string uri;

			foreach (DataAccess.IElement temp in elements)
			{
				uri = temp.Uri.Substring(temp.Uri.LastIndexOf("/") + 1).ToLower();
				Elements.Remove(uri);
			}
		}
		#endregion

		#endregion

		#region IWebDAVFolder Members

		#region Overall functionality
		public virtual bool CompleteInitialization()
		{
			if (_initializationStatus != InitializationStatus.Full)
			{
				// Status is set to Full before Refresh so this refresh also lists the children;
				// returns true only the first time.
				_initializationStatus = InitializationStatus.Full;
				Refresh();
				return true;
			}
			return false;
		}
		protected virtual void MergeElements(DataAccess.IElement[] elements, IDictionary destination)
		{
			string uri;

			// The loop variable is typed Element, so every item must be an Element instance or the
			// cast throws.
			foreach (Element temp in elements)
			{
				uri = temp.Uri;
				uri = uri.Substring(uri.LastIndexOf("/") + 1).ToLower();
				// New keys are stored and subscribed to; an existing key keeps its instance and
				// only receives the fetched properties.
				if (!destination.Contains(uri))
				{
					destination.Add(uri, temp);
					temp.Deleted += new EventHandler(element_Deleted);
					temp.Renamed += new ElementRenamedEventHandler(element_Renamed);
				}
				else
				{
					utilities.UpdateProperties(((IElement)destination[uri]), temp);
				}
			}
		}
		/// <summary>
		/// Removes each returned element's key from the given dictionary; Refresh uses it to strike
		/// still-present children from its delete list.
		/// </summary>
		public virtual void RemoveExistingElements(DataAccess.IElement[] elements, IDictionary destination)
		{
			string uri;

			foreach (IElement temp in elements)
			{
				uri = temp.Uri;
				uri = uri.Substring(uri.LastIndexOf("/") + 1).ToLower();

				if (destination.Contains(uri))
				{
					destination.Remove(uri);
				}

			}
		}

		public virtual void Refresh()
		{
			// The nine properties requested for each child when the folder lists its contents.
			Refresh(new string[] { "DAV:displayname", "DAV:contentclass", "DAV:getcontentlength", "DAV:isfolder", "DAV:hassubs", "urn:schemas:contacts:cn", "DAV:ishidden", "DAV:getlastmodified", "DAV:hasattachment" });
		}

		/// <summary>
		/// Fetches matching children in pages of 50 without touching Elements, e.g. requests
		/// "0-49", then "50-99".
		/// </summary>
		public virtual IWebDAVElement[] Search(string conditions, params string[] propertiesToLoad)
		{
			int rangeStart;
			ArrayList temp = new ArrayList();

			rangeStart = 0;
			DataAccess.IElement[] result;
			do
			{
				result = webDAVLayer.Search(this.Uri, string.Format("{0}-{1}", rangeStart, rangeStart + 50 - 1), conditions, propertiesToLoad);
				foreach (IElement elt in result)
				{
					temp.Add(elt);
				}
				rangeStart += 50;
			} while (result.Length == 50);


			// Every result must implement IWebDAVElement or ToArray throws.
			return (IWebDAVElement[])temp.ToArray(typeof(IWebDAVElement));
		}

		public void RetrieveProperties(params string[] propertiesToLoad)
		{
			IElement temp = webDAVLayer.PropFind(this.Uri, propertiesToLoad);
			utilities.UpdateProperties(this, temp);
		}
		protected virtual void Refresh(params string[] propertiesToLoad)
		{
			if (!_RefreshInProgress)
			{
				// Set before Elements is read below, since that getter calls Initialize and could
				// otherwise recurse into Refresh.
				_RefreshInProgress = true;
				try
				{
					IElement[] elements;
					IElement temp;


					// Snapshot of current children; whatever is still in it after all pages were
					// merged is no longer on the server.
					IDictionary toDelete = (IDictionary)((ICloneable)Elements).Clone();
					lock (webDAVLayer)
					{
						temp = webDAVLayer.PropFind(this.Uri);
						utilities.UpdateProperties(this, temp);

						if (_initializationStatus == InitializationStatus.Full)
						{
							int num;
							int rangeStart;

							try
							{
								// A missing or non-int child count falls back to -1, which makes
								// every progress report 0.
								num = (int)temp.Properties["DAV:childcount"].Value;
							}
							catch
							{
								num = -1;
							}
							rangeStart = 0;
							do
							{
								elements = webDAVLayer.Search(this.Uri, string.Format("{0}-{1}", rangeStart, rangeStart + 50 - 1), "", propertiesToLoad);
								MergeElements(elements, this.Elements);
								RemoveExistingElements(elements, toDelete);
								rangeStart += 50;
								// Progress is pages so far times 50 over the child count, e.g. 120
								// children gives 41 then 83.
								this.OnStatusChanged(new StatusChangedEventArgs((num > 0) ? (rangeStart * 100 / num) : 0));
							} while (elements.Length == 50);
							// Removal happens after paging so a child is deleted only when no page
							// returned it.
							foreach (DictionaryEntry remove in toDelete)
							{
								this.Elements.Remove(remove.Key);
							}

						}
					}
				}
				finally
				{
					_RefreshInProgress = false;
				}
			}
		}

		public override PropertyCollection Properties
		{
			get
			{
				Initialize();
				return base.Properties;
			}
		}

		public override IDictionary Elements
		{
			get
			{
				Initialize();
				return base.Elements;
			}
		}
		public virtual void LoadProperties(params string[] propertiesToLoad)
		{
			IElement temp;
			lock (webDAVLayer)
			{
				temp = webDAVLayer.PropFind(this.Uri, propertiesToLoad);
			}
			utilities.UpdateProperties(this, temp);
		}
		#endregion

		#region Methods
		public void CreateFolder(string name)
		{
			IFolder temp;

			// Keys are lowercase, so an existing child differing only in case also skips creation.
			if (!this.Elements.Contains(name.ToLower()))
			{
				lock (webDAVLayer)
				{
					temp = webDAVLayer.MkCol(this, name);
				}
				this.Elements.Add(name.ToLower(), temp);
			}

		}

		public void Move(IWebDAVFolder destination, params IWebDAVElement[] elements)
		{
			lock (webDAVLayer)
			{
				// The handler is attached only for this call so layer progress reaches
				// StatusChanged; removing a new delegate on the same method detaches it.
				webDAVLayer.StatusChanged += new StatusChangedEventHandler(webDAVLayer_StatusChanged);
				webDAVLayer.Move(destination, elements);
				webDAVLayer.StatusChanged -= new StatusChangedEventHandler(webDAVLayer_StatusChanged);
			}
		}

		public void Copy(IWebDAVFolder destination, params IWebDAVElement[] elements)
		{
			webDAVLayer.StatusChanged += new StatusChangedEventHandler(webDAVLayer_StatusChanged);
			webDAVLayer.Copy(destination, elements);
			webDAVLayer.StatusChanged -= new StatusChangedEventHandler(webDAVLayer_StatusChanged);
		}

		public void Delete(params IWebDAVElement[] elements)
		{
		}
		#endregion
		#endregion

		#region IWebDAVElement Members

		#region Methods
		void IWebDAVElement.Move(IWebDAVFolder destination)
		{
			lock (webDAVLayer)
			{
				webDAVLayer.Move(destination, new IWebDAVElement[] { this });
			}
		}

		void IWebDAVElement.Copy(IWebDAVFolder destination)
		{
			lock (webDAVLayer)
			{
				webDAVLayer.Copy(destination, new IWebDAVElement[] { this });
			}
		}

		void IWebDAVElement.Delete()
		{
		}

		#endregion
		#endregion

		#region Event Handlers

		void element_Deleted(object sender, EventArgs e)
		{
			IElement temp = sender as IElement;
			if (temp != null)
			{
				string uri = temp.Uri.Substring(temp.Uri.LastIndexOf("/") + 1).ToLower();
				if (this.Elements.Contains(uri))
				{
					this.Elements.Remove(uri);
				}
			}
		}

		void element_Renamed(object sender, ElementRenamedEventArgs e)
		{
			// Re-keys the child under the last segment of its updated Uri; unknown old names are
			// ignored.
			if (this.Elements.Contains(e.OldName.ToLower()))
			{
				IElement temp = (IElement)this.Elements[e.OldName.ToLower()];
				this.Elements.Remove(e.OldName.ToLower());
				this.Elements.Add(temp.Uri.Substring(temp.Uri.LastIndexOf("/") + 1).ToLower(), temp);
			}

		}

		void webDAVLayer_StatusChanged(object sender, StatusChangedEventArgs e)
		{
			OnStatusChanged(e);
		}

		/// <summary>
		/// Raises the StatusChanged event
		/// </summary>
		/// <param name="e">the event object</param>
		protected void OnStatusChanged(StatusChangedEventArgs e)
		{
			if (this.StatusChanged != null)
			{
				this.StatusChanged(this, e);
			}
		}

		#endregion
	}
}
