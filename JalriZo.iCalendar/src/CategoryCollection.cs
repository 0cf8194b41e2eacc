namespace JalriZo.iCalendar {
using System;
using System.Collections;
using System.Text;

	/// <summary>
	/// Stores strings in a list.
	/// </summary>
	public class CategoryCollection: CollectionBase {

		/// <summary>
		/// Splits on commas and drops empty entries. "a,,b" gives two items, String.Empty gives
		/// none, and a null argument throws NullReferenceException. Spaces are kept, so "a, b"
		/// stores " b".
		/// </summary>
		public CategoryCollection(string categories) {
			foreach(string category in categories.Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries)) {
				Add(category);
			}
		}
		#region CollectionBase(1,n) Operations
		/// <summary>
		/// Adds a string to the collection.
		/// </summary>
		/// <param name="stringValue">A string representing a Category param value.</param>
		public virtual void Add(string stringValue) {
			// There is no duplicate or null check; the same category can be stored twice.
			List.Add(stringValue);
		}
		/// <summary>
		/// Inserts a string into the collection.
		/// </summary>
		/// <param name="index">Location to insert the object.</param>
		/// <param name="categoryValue">A string representing a Category param value.</param>
		public void Insert(int index, string categoryValue) {
			List.Insert(index, categoryValue);
		}
		/// <summary>
		/// Removes a string from the collection.
		/// </summary>
		/// <param name="stringValue">A string representing a Category param value.</param>
		public virtual void Remove(string stringValue) {
			List.Remove(stringValue);
		}
		/// <summary>
		/// Determine if a particular string is stored in the collection.
		/// </summary>
		/// <param name="stringValue">A string representing a Category param value.</param>
		/// <returns>True if the string is stored in the collection.</returns>
		public bool Contains(string stringValue) {
			return List.Contains(stringValue);
		}
		/// <summary>
        /// Gets the index of the string.
		/// </summary>
		/// <param name="stringValue">A string representing a Category param value.</param>
		/// <returns>Index of the string.</returns>
		public int IndexOf(string stringValue) {
			return List.IndexOf(stringValue);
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

		/// <summary>
		/// Uses ordinal, case-sensitive == and returns the stored instance, or null when nothing
		/// matches.
		/// </summary>
		public string FindCategory(string category) {
			foreach(string item in this) {
				if (item == category) return item;
			}
			return null;
		}

		/// <summary>
		/// Joins the items with commas, e.g. ["a","b"] gives "a,b". An item that itself contains a
		/// comma comes back as two items when passed to the constructor again.
		/// </summary>
		public override string ToString() {
			StringBuilder builder = new StringBuilder();
			
			foreach(string category in this) {
				builder.Append(category);
				builder.Append(",");
			}
			
			string output = builder.ToString();

			// This guard keeps an empty collection from calling Substring with length -1; an empty
			// collection returns "".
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
