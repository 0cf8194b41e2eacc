/*
 * Wraps one WebDAV resource as an Element whose properties are fetched from the server on demand.
 * Each instance builds its own WebDAVLayer from the Connection and passes it, with itself, to a
 * Utilities helper that applies fetched properties and handles property adds and changes. Reading
 * Properties goes through Initialize, which issues a PROPFIND via Refresh while the initialization
 * status is None. Refresh, LoadProperties, Move and Copy lock on the layer instance, and the
 * _RefreshInProgress flag turns nested Refresh calls into no-ops.
 */
using System;
using System.Collections.Specialized;
using Zaldatec.Catalog.DataAccess;

namespace Zaldatec.Catalog.WebDAV
{
    public class WebDAVElement : Element, IWebDAVElement
    {
        protected WebDAVLayer webDAVLayer;
        /// <summary>
        /// Fixed at construction; None makes every Properties read refresh from the server, and
        /// CompleteInitialization moves it to Full.
        /// </summary>
        InitializationStatus _initializationStatus;
        Utilities utilities;
        /// <summary>
        /// Reentrancy guard: set for the duration of Refresh so any call back into Refresh, for
        /// example through the Properties getter, returns without another request.
        /// </summary>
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
        public void RetrieveProperties(params string[] propertiesToLoad)
        {
            IElement temp = webDAVLayer.PropFind(this.Uri, propertiesToLoad);
            utilities.UpdateProperties(this, temp);
        }
        public WebDAVElement(string uri, Connection connection)
            : this(uri, connection, InitializationStatus.None)
        {
        }
        protected override void OnPropertyChange(DataAccess.PropertyChangeEventArgs e)
        {
            base.OnPropertyChange(e);
            utilities.HandlePropertyChange(e, _initializationStatus);
            // A display-name change renames on the server, so the element re-reads its properties
            // and takes its new Uri from DAV:href.
            if (e.Property.Name == "DAV:displayname")
            {
                Refresh();
                string oldName = this.Uri.Substring(Uri.LastIndexOf("/") + 1);
                _Uri = (string)this.Properties["DAV:href"].Value;

                OnRenamed(new ElementRenamedEventArgs(oldName));
            }
        }

        public void Remove()
        {
            utilities.Remove();
            OnDeleted();
        }

        protected internal WebDAVElement(string uri, Connection connection, InitializationStatus initializationStatus)
            : base(uri)
        {
            _RefreshInProgress = false;

            // Each element owns a separate layer, so the lock statements below only serialize
            // calls made through this element.
            webDAVLayer = new WebDAVLayer(new WebDAVObjectFactory(connection));
            webDAVLayer.Credential = connection.Credential;
            // Layers built from the same Connection object (equal hash codes) get the same group
            // name.
            webDAVLayer.ConnectionGroup = connection.GetHashCode().ToString();

            utilities = new Utilities(this, webDAVLayer);
            _initializationStatus = initializationStatus;
        }

        public NameValueCollection Capabilities()
        {
            return utilities.Capabilities(this.Uri);
        }

        protected internal void Initialize()
        {
            // Status is left at None here, so with None every Properties access repeats the
            // PROPFIND.
            if (_initializationStatus == InitializationStatus.None)
            {
                Refresh();
            }
        }

        /// <summary>
        /// Refreshes first, then marks the element Full; returns true only on the call that changes
        /// the status, false afterwards.
        /// </summary>
        public bool CompleteInitialization()
        {
            if (_initializationStatus != InitializationStatus.Full)
            {
                Refresh();
                _initializationStatus = InitializationStatus.Full;
                return true;
            }
            return false;
        }

        public virtual void Refresh()
        {
            if (!_RefreshInProgress)
            {
                // Set before the request because updating properties can re-enter this method
                // through the Properties getter.
                _RefreshInProgress = true;
                try
                {
                    lock (webDAVLayer)
                    {
                        IElement temp = webDAVLayer.PropFind(this.Uri);
                        utilities.UpdateProperties(this, temp);
                    }
                }
                finally
                {
                    // Reset in finally so a failed request does not leave the element unable to
                    // refresh again.
                    _RefreshInProgress = false;
                }
            }
        }

        public virtual void LoadProperties(params string[] propertiesToLoad)
        {
            IElement temp;
            // Only the request runs under the lock; applying the result to this element happens
            // after it is released.
            lock (webDAVLayer)
            {
                temp = webDAVLayer.PropFind(this.Uri, propertiesToLoad);
            }
            utilities.UpdateProperties(this, temp);
        }
        #region Overall functionality
        public override PropertyCollection Properties
        {
            get
            {
                Initialize();
                return base.Properties;
            }
        }

        #endregion

        #region IWebDAVElement Members

        #region Methods

        public void Move(IWebDAVFolder destination)
        {
            lock (webDAVLayer)
            {
                webDAVLayer.Move(destination, new IWebDAVElement[] { this });
            }
        }

        public void Copy(IWebDAVFolder destination)
        {
            lock (webDAVLayer)
            {
                webDAVLayer.Copy(destination, new IWebDAVElement[] { this });
            }
        }

        public void Rename(string newName)
        {
            // Setting the value raises the change handling above; the refresh and href read then
            // pick up the server-side result.
            this.Properties["DAV:displayName"].Value = newName;
            Refresh();
            _Uri = (string)this.Properties["DAV:href"].Value;
        }

        public void Delete()
        {
            webDAVLayer.Delete(new IElement[] { this });
        }
        #endregion
        #endregion
    }
}
