/*
 * Wraps a contact's field dictionary without parsing it. GetValues returns the dictionary as
 * given, or a new empty one when none was supplied, so callers never receive null.
 */
namespace Zaldatec.Catalog.SyncService.CatalogConnectors.RestApi 
{
	using System.Collections.Generic;

	public class ContactData
	{
		#region Fields

		private readonly Dictionary<string, object> values;

		#endregion

		#region Constructors

		public ContactData()
		{
		}

		public ContactData(Dictionary<string, object> values)
		{
			this.values = values;
		}

		#endregion

		#region Methods

		public Dictionary<string, object> GetValues()
		{
			return this.values ?? new Dictionary<string, object>();
		}

		#endregion
	}
}
