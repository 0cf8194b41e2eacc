using System;
using System.Collections;
using System.Text;
using JalriZo.iCalendar.Parameters;

namespace JalriZo.iCalendar {
	/// <summary>
	/// Stores DateTime Objects in a list.
	/// </summary>
	public class DateTimeCollection: CollectionBase {

        private ValueDataType _type;

		public DateTimeCollection() {}

        public DateTimeCollection(ValueDataType dateType) {
            _type = dateType;
        }
		
		/// <summary>
		/// Each comma-separated entry is parsed by the same type test that ToString uses to write
		/// it, so one ValueDataType governs both reading and writing. A null datelist throws before
		/// anything is added.
		/// </summary>
		public DateTimeCollection(string datelist, ValueDataType dateType) {
            _type = dateType;
            
            //convert to valid c# format
            foreach(string date in datelist.Split(',')) {

                // Only a Date type selects DateFormat. A null type or any other type falls back to
                // DateTimeFormat.
                if ((_type != null) && (ValueDataType.Date.Equals(_type.Value))) {
                    Add(DateFormat.Parse(date));
                }
                else {
                    Add(DateTimeFormat.Parse(date));
                }
            }
        }
		
		
		#region CollectionBase(1,n) Operations
		/// <summary>
		/// Adds a DateTime to the collection.
		/// </summary>
		/// <param name="dateValue">A DateTime Object representing a DateTime String.</param>
		public virtual void Add(DateTime dateValue) {
			List.Add(dateValue);
		}
		/// <summary>
		/// Inserts a DateTime into the collection.
		/// </summary>
		/// <param name="index">Location to insert the object.</param>
		/// <param name="dateValue">A DateTime Object representing a DateTime String.</param>
		public void Insert(int index, DateTime dateValue) {
			List.Insert(index, dateValue);
		}
		/// <summary>
		/// Removes a DateTime from the collection.
		/// </summary>
		/// <param name="dateValue">A DateTime Object representing a DateTime String.</param>
		public virtual void Remove(DateTime dateValue) {
			// CollectionBase throws ArgumentException when the value is absent. Only the first
			// equal entry is removed.
			List.Remove(dateValue);
		}
		/// <summary>
		/// Determine if a particular DateTime is stored in the collection.
		/// </summary>
		/// <param name="dateValue">A DateTime Object representing a DateTime String.</param>
		/// <returns>True if the DateTime is stored in the collection.</returns>
		public bool Contains(DateTime dateValue) {
			return List.Contains(dateValue);
		}
		/// <summary>
        /// Gets the index of the DateTime.
		/// </summary>
		/// <param name="dateValue">A DateTime Object representing a DateTime String.</param>
		/// <returns>Index of the DateTime.</returns>
		public int IndexOf(DateTime dateValue) {
			return List.IndexOf(dateValue);
		}
        /// <summary>
        /// Copies all elements of the current index to the specified 
        /// array starting, at the specified destination array index.
        /// </summary>
        /// <param name="array">The destination of the elements copied from the List.</param>
        /// <param name="index">A 32-bit integer 
        /// that represents the index in the Array at which 
        /// copying begins.</param>
        public void CopyTo(DateTime[] array, int index) {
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

		public DateTime FindDate(DateTime date) {
			foreach(DateTime item in this) {
				// DateTime.Compare looks only at ticks, so a UTC value and a local value with
				// equal ticks match here.
				if (DateTime.Compare(item, date) == 0) return item;
			}
			// DateTime.MinValue is the result when no entry matches.
			return DateTime.MinValue;
		}

		public override string ToString() {
			StringBuilder builder = new StringBuilder();
			
			foreach(DateTime date in this) {
				if ((_type != null) && (ValueDataType.Date.Equals(_type.Value))) {
					builder.Append(DateFormat.Format(date));
				}
				else {
					builder.Append(DateTimeFormat.Format(date));
				}
				builder.Append(",");
			}
			
			string output = builder.ToString();

			// Drops the trailing comma, so two dates written as "a,b," become "a,b". An empty
			// collection stays "" and skips Substring.
			if (output.Length > 0) {
				output = output.Substring(0, output.Length - 1);
			}

			return output;
		}

		/// <summary>
		/// Uses DateTime.ToString(), which is the current culture's default format, not DateFormat
		/// or DateTimeFormat.
		/// </summary>
		public string ToShortDate() {
			StringBuilder builder = new StringBuilder();
			
			foreach(DateTime date in this) {
				builder.Append(date.ToString());
				builder.Append(",");
			}
			
			string output = builder.ToString();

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
		public virtual DateTime this[int index] {
			get { return (DateTime) (List[index]); }
		}
		#endregion
	}
}
