namespace JalriZo.iCalendar {
using System;
using System.Collections;
using System.Text;

	/// <summary>
	/// Stores integers in a list.
	/// </summary>
	public class NumberCollection: CollectionBase {

		/// <summary>
		/// Convert.ToInt32 accepts surrounding whitespace, so "1, 2" yields 1 and 2. An empty
		/// entry, as in "" or "1,,2", throws FormatException, and a value outside the Int32 range
		/// throws OverflowException.
		/// </summary>
		public NumberCollection(string numbers) {
			foreach(string number in numbers.Split(',')) {
				Add(Convert.ToInt32(number));
			}
		}
		#region CollectionBase(1,n) Operations
		/// <summary>
		/// Adds an integer to the collection.
		/// </summary>
		/// <param name="i">An integer value.</param>
		public virtual void Add(int i) {
			List.Add(i);
		}
		/// <summary>
		/// Inserts an integer into the collection.
		/// </summary>
		/// <param name="index">Location to insert the object.</param>
		/// <param name="i">An integer value.</param>
		public void Insert(int index, int i) {
			List.Insert(index, i);
		}
		/// <summary>
		/// Removes an integer from the collection.
		/// </summary>
		/// <param name="i">An integer value.</param>
		public virtual void Remove(int i) {
			// CollectionBase throws ArgumentException when the value is absent. Only the first
			// equal entry is removed.
			List.Remove(i);
		}
		/// <summary>
		/// Determine if a particular integer is stored in the collection.
		/// </summary>
		/// <param name="i">An integer value.</param>
		/// <returns>True if the integer is stored in the collection.</returns>
		public bool Contains(int i) {
			return List.Contains(i);
		}
		/// <summary>
        /// Gets the index of the integer.
		/// </summary>
		/// <param name="i">An integer value.</param>
		/// <returns>Index of the integer.</returns>
		public int IndexOf(int i) {
			return List.IndexOf(i);
		}
        /// <summary>
        /// Copies all elements of the current index to the specified 
        /// array starting, at the specified destination array index.
        /// </summary>
        /// <param name="array">The destination of the elements copied from the List.</param>
        /// <param name="index">A 32-bit integer 
        /// that represents the index in the Array at which 
        /// copying begins.</param>
        public void CopyTo(int[] array, int index) {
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

		public int FindNumber(int number) {
			foreach(int item in this) {
				if (item == number) return item;
			}
			// -1 is the result when no entry matches.
			return -1;
		}

		public override string ToString() {
			StringBuilder builder = new StringBuilder();
			
			foreach(int number in this) {
				builder.Append(number);
				builder.Append(",");
			}
			
			string output = builder.ToString();

			// Removes the final comma, so 3 and 7 give "3,7," and then "3,7". An empty collection
			// stays "".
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
		public virtual int this[int index] {
			get { return (int) (List[index]); }
		}
		#endregion
	}

}
