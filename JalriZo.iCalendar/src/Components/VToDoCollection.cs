/*
 * A strongly typed list of to-do components built on CollectionBase. It adds a lookup by unique
 * identifier and a text rendering that joins the output of every item.
 */
#region Usings

using System;
using System.Collections;
using System.Text;
using JalriZo.iCalendar;

#endregion

namespace JalriZo.iCalendar.Components
{
	public class VToDoCollection : CollectionBase 
	{
		public virtual void Add( VToDo t )
		{
			this.List.Add(t);
		}

		public virtual void Insert( int index, VToDo t ) 
		{
			this.List.Insert(index, t);
		}
    
		public virtual void Remove( VToDo t ) 
		{
			this.List.Remove(t);
		}
    
		public virtual bool Contains( VToDo t ) 
		{
			return this.List.Contains(t);
		}
    
		public virtual int IndexOf( VToDo t ) 
		{
			return this.List.IndexOf(t);
		}

		public virtual void CopyTo( VToDo[] array, int index ) 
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
		
		public virtual VToDo FindToDoByUID( string uid ) 
		{
			// Returns the first item whose UniqueIdentifier value equals the argument, or null if
			// none does. It reads the typed UniqueIdentifier member rather than Properties, so
			// every item checked before a match needs that member set.
			foreach(VToDo t in this) 
			{
				if(t.UniqueIdentifier.Value == uid) 
				{
					return t;
				}
			}
			return null;
		}

		public override string ToString()
		{
			StringBuilder s = new StringBuilder();
			foreach(VToDo t in this) 
			{
				s.Append(t.ToString());
			}
			return s.ToString();
		}

		public virtual VToDo this[int index] 
		{
			get
			{
				return (VToDo)this.List[index];
			}
		}
	}
}
