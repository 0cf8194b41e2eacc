/*
 * A strongly typed list of time zone components built on CollectionBase. It adds a lookup by TZID
 * and a text rendering that joins the output of every zone.
 */
#region Usings

using System;
using System.Collections;
using System.Text;
using JalriZo.iCalendar;
using JalriZo.iCalendar.Properties;

#endregion

namespace JalriZo.iCalendar.Components
{
	public class VTimeZoneCollection : CollectionBase 
	{
		public virtual void Add( VTimeZone t )
		{
			this.List.Add(t);
		}

		public virtual void Insert( int index, VTimeZone t ) 
		{
			this.List.Insert(index, t);
		}
    
		public virtual void Remove( VTimeZone t ) 
		{
			this.List.Remove(t);
		}
    
		public virtual bool Contains( VTimeZone t ) 
		{
			return this.List.Contains(t);
		}
    
		public virtual int IndexOf( VTimeZone t ) 
		{
			return this.List.IndexOf(t);
		}

		public virtual void CopyTo( VTimeZone[] array, int index ) 
		{
			this.List.CopyTo(array, index);
		}

		public virtual bool IsSynchronized 
		{
			get { return this.List.IsSynchronized; }
		}

		public virtual object SyncRoot 
		{
			get { return this.List.SyncRoot; }
		}
		
		public virtual VTimeZone FindTimeZoneByTZID( string tzid ) 
		{
			// Reads the TZID from the generic Properties list rather than from the TZID field, so
			// the lookup works before ToBindable has run. It returns the first match in list
			// order, and gives null for an empty list or when nothing matches.
			foreach(VTimeZone c in this) 
			{
				Property id = c.Properties.FindPropertyByName(Property.TimeZoneIdentifier);
				if(id != null && id.Value == tzid) 
				{
					return c;
				}
			}
			return null;
		}

		public override string ToString()
		{
			StringBuilder s = new StringBuilder();
			// Zones are written in list order, so an empty collection yields an empty string.
			foreach(VTimeZone c in this) 
			{
				s.Append(c.ToString());
			}
			return s.ToString();
		}

		public virtual VTimeZone this[int index] 
		{
			get
			{
				return (VTimeZone)this.List[index];
			}
		}
	}
}
