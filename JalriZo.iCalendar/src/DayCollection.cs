namespace JalriZo.iCalendar {
using System;
using System.Collections;
using System.Text;

	/// <summary>
	/// Stores strings in a list.
	/// </summary>
	public class DayCollection: CollectionBase {

		/// <summary>
		/// Entries are stored exactly as split, with no trimming or checks. An empty string gives
		/// one empty entry, and ",," gives three. A null argument throws.
		/// </summary>
		public DayCollection(string days) {
			foreach(string day in days.Split(',')) {
				Add(day);
			}
		}
		#region CollectionBase(1,n) Operations
		/// <summary>
		/// Adds a string to the collection.
		/// </summary>
		/// <param name="dayValue">A string representing a Day param value.</param>
		public virtual void Add(string dayValue) {
			List.Add(dayValue);
		}
		/// <summary>
		/// Inserts a string into the collection.
		/// </summary>
		/// <param name="index">Location to insert the object.</param>
		/// <param name="dayValue">A string representing a Day param value.</param>
		public void Insert(int index, string dayValue) {
			List.Insert(index, dayValue);
		}
		/// <summary>
		/// Removes a string from the collection.
		/// </summary>
		/// <param name="dayValue">A string representing a Day param value.</param>
		public virtual void Remove(string dayValue) {
			// CollectionBase throws ArgumentException when the value is absent. Only the first
			// equal entry is removed.
			List.Remove(dayValue);
		}
		/// <summary>
		/// Determine if a particular string is stored in the collection.
		/// </summary>
		/// <param name="dayValue">A string representing a Day param value.</param>
		/// <returns>True if the string is stored in the collection.</returns>
		public bool Contains(string dayValue) {
			return List.Contains(dayValue);
		}
		/// <summary>
        /// Gets the index of the string.
		/// </summary>
		/// <param name="dayValue">A string representing a Day param value.</param>
		/// <returns>Index of the string.</returns>
		public int IndexOf(string dayValue) {
			return List.IndexOf(dayValue);
		}
        /// <summary>
        /// Copies all elements of the current index to the specified 
        /// array starting, at the specified destination array index.
        /// </summary>
        /// <param name="array">The destination of the elements copied from the List.</param>
        /// <param name="index">A 32-bit integer 
        /// that represents the index in the Array at which 
        /// copying begins.</param>
        public void CopyTo(string[] array, int index) {
            List.CopyTo(array, index);
        }
		/// <summary>
		/// Gets whether the collection is synchronized.
		/// </summary>
		public bool IsSynchronized {
			get { return List.IsSynchronized; }
		}
		/// <summary>
		/// Gets the SyncRoot of the collection.
		/// </summary>
		public object SyncRoot {
			get { return List.SyncRoot; }
		}

		public string FindDay(string Day) {
			foreach(string item in this) {
				// String equality here is ordinal and case-sensitive, so "MO" does not match "mo".
				if (item == Day) return item;
			}
			// Null is the result when no entry matches.
			return null;
		}

		public override string ToString() {
			StringBuilder builder = new StringBuilder();
			
			foreach(string day in this) {
				builder.Append(day);
				builder.Append(",");
			}
			
			string output = builder.ToString();

			// Strips the comma appended after the last day. The length check keeps an empty
			// collection from calling Substring with -1.
			if (output.Length > 0) {
				output = output.Substring(0, output.Length - 1);
			}

			return output;
		}
		#endregion

		#region CollectionBase(n), n!=(1,n) Operations
		/// <summary>
		/// Indexer for the collection.
		/// </summary>
		public virtual string this[int index] {
			get { return (string) (List[index]); }
		}
		#endregion
	}

}
