namespace JalriZo.iCalendar.Components
{
	using System;
	using System.Collections;
	using System.Text;

	/// <summary>
	/// Stongly-typed collection of Component's
	/// </summary>
	public class ComponentCollection : CollectionBase
	{
		/// <summary>
		/// add a component to this collection
		/// </summary>
		/// <param name="p">component to add</param>
		public virtual void Add(Component p)
		{
			// There is no null or duplicate check, and insertion order is kept for output.
			this.List.Add(p);
		}

		/// <summary>
		/// insert a component into this collection at a specific spot
		/// </summary>
		/// <param name="index">index in the array</param>
		/// <param name="p">component to add</param>
		public virtual void Insert(int index, Component p)
		{
			this.List.Insert(index, p);
		}

		/// <summary>
		/// remove a component from this collection
		/// </summary>
		/// <param name="p">component to remove</param>
		public virtual void Remove(Component p)
		{
			this.List.Remove(p);
		}

		/// <summary>
		/// find out if this collection contains a component or not
		/// </summary>
		/// <param name="p">component to find</param>
		/// <returns>true if it exists in this collection, false otherwise</returns>
		public virtual bool Contains(Component p)
		{
			return (this.List.Contains(p));
		}

		/// <summary>
		/// get a components index in this collection
		/// </summary>
		/// <param name="p">component of which to find the index</param>
		/// <returns>index of the component in this collection</returns>
		public virtual int IndexOf(Component p)
		{
			return this.List.IndexOf(p);
		}

		/// <summary>
		/// copies this collection into an array
		/// </summary>
		/// <param name="array">array to copy this collection to</param>
		/// <param name="index">index of the array to start at</param>
		public virtual void CopyTo(Component[] array, int index)
		{
			this.List.CopyTo(array, index);
		}

		/// <summary>
		/// checks to see if collection is synchronized
		/// </summary>
		public virtual bool IsSynchronized
		{
			get
			{
				return this.List.IsSynchronized;
			}
		}

		/// <summary>
		/// SynRoot
		/// </summary>
		public virtual object SyncRoot
		{
			get
			{
				return this.List.SyncRoot;
			}
		}

		/// <summary>
		/// find a component in this collection by its name
		/// </summary>
		/// <param name="name">name of the component to find</param>
		/// <returns>a component with its name equal to name</returns>
		public virtual Component FindComponentByName(string name)
		{
			foreach(Component component in this)
			{
				// Name is uppercased, so the search string must be uppercase to match. The first
				// match wins, and null is returned when there is none.
				if( component.Name == name )
				{
					return component;
				}
			}
			return null;
		}

		/// <summary>
		/// convererts this collection to the .ics (iCalendar) string format
		/// </summary>
		/// <returns>collection in .ics format</returns>
		public override string ToString()
		{
			// Components are rendered in list order and each writes its own BEGIN and END lines.
			// An empty collection gives "".
			StringBuilder builder = new StringBuilder();
			foreach(Component component in this)
			{
				builder.Append( component.ToString() );
			}
			return builder.ToString();
		}

		/// <summary>
		/// converts this component to RDF format
		/// </summary>
		/// <returns>component in RDF format</returns>
		public virtual string ToRDF()
		{
			StringBuilder builder = new StringBuilder();
			foreach( Component component in this )
			{
				// Each component's RDF is wrapped in its own component element. An empty
				// collection gives "".
				builder.Append( component.ToRDF() );
			}
			return builder.ToString();
		}

		/// <summary>
		/// strongly typed indexer
		/// </summary>
		public virtual Component this[int index]
		{
			get
			{
				// CollectionBase throws ArgumentOutOfRangeException for an index outside
				// 0..Count-1.
				return (Component) this.List[index];
			}
		}

	}
}
