using System.Collections.Specialized;
using System.Xml;
using Zaldatec.Catalog.DataAccess;

namespace Zaldatec.Catalog.WebDAV
{
	/// <summary>
	/// Server work shared by WebDAVElement and WebDAVFolder: writing properties back, deleting, reading properties in.
	/// </summary>
	internal class Utilities
	{
		private readonly IElement _owner;
		private readonly WebDAVLayer _layer;

		public Utilities(IElement owner, WebDAVLayer layer)
		{
			_owner = owner;
			_layer = layer;
		}

		public void HandlePropertyAdd(PropertyChangeEventArgs e, InitializationStatus initializationStatus)
		{
			// an element never read from the server has nothing there to update
			if (initializationStatus != InitializationStatus.None)
				WriteProperty(e.Property);
		}

		/// <summary>
		/// Same rule as HandlePropertyAdd: only an element already read is written to at once.
		/// </summary>
		public void HandlePropertyChange(PropertyChangeEventArgs e, InitializationStatus initializationStatus)
		{
			if (initializationStatus != InitializationStatus.None)
				WriteProperty(e.Property);
		}

		public void ForceFlush(bool onlyDirty)
		{
			_layer.PropPatch(_owner, onlyDirty);
		}

		public void Remove()
		{
			_layer.Delete(_owner);
		}

		public void Rename(string newName)
		{
			// Only the property changes here. For a WebDAVFolder, its change handler then writes
			// the name and reloads the folder.
			_owner.Properties["DAV:displayname"].Value = newName;
		}

		public NameValueCollection Capabilities(string uri)
		{
			return _layer.Options(uri);
		}

		/// <summary>
		/// Copies the properties read into source over those of destination, without raising events or marking them changed.
		/// </summary>
		public void UpdateProperties(IElement destination, IElement source)
		{
			PropertyCollection properties = destination.Properties;
			// Events are off so the copied values are not written back through the change
			// handlers. The finally block turns them on again even if a copy throws.
			properties.SuppressEvents = true;
			try
			{
				// Existing properties keep their object and get the new value, and new ones are
				// added as copies. The changed flag is cleared so a later dirty-only flush skips
				// them.
				foreach (IProperty property in source.Properties)
				{
					if (properties.Contains(property.Name))
						properties[property.Name].Value = property.Value;
					else
						properties.Add(new Property(property.Name, property.DataType, property.Value));
					((Property)properties[property.Name]).ResetChangedFlag();
				}
			}
			finally
			{
				properties.SuppressEvents = false;
			}
		}

		private void WriteProperty(IProperty property)
		{
			// One PROPPATCH per property, sent at once. The flag is cleared afterwards so a
			// dirty-only flush does not send the property again.
			XmlElement node = _layer.PreparePropPatchRequest();
			node.AppendChild(WebDAVLayer.EncodeProperty(property, node.OwnerDocument));
			_layer.SendPropPatchRequest(_owner, node);
			((Property)property).ResetChangedFlag();
		}
	}
}
