/*
 * Holds the free/busy type parameter as trimmed text and exposes four standard values as static
 * strings.
 */
#region Usings
using System;
#endregion

namespace JalriZo.iCalendar.Parameters
{
	/// <summary>
	/// This parameter specifies the free or busy time type.
	/// 
	/// Example:
	///		;FBTYPE=FREE
	/// </summary>
	public sealed class FreeBusyType : Parameter
	{
		#region Private Static Fields
		private static string _free = "FREE";
		private static string _busy = "BUSY";
		private static string _busyUnaivailable = "BUSY-UNAVAILABLE";
		private static string _busyTentative = "BUSY-TENTATIVE";
		#endregion

		#region Private Fields
		/// <summary>
		/// Whatever the constructor receives becomes the value once surrounding whitespace is
		/// removed. Nothing restricts it to the four constants, so an extension type passes through
		/// unchanged. It is null if the parameterless constructor was used.
		/// </summary>
		private string _value;
		#endregion

		#region Constructors
		public FreeBusyType() : base() 
		{
			Name = Parameter.FreeBusyType;
		}

		public FreeBusyType( string parameterValue ) : this()
		{
			// A null argument throws NullReferenceException from Trim.
			_value = parameterValue.Trim();
		}
		#endregion

		#region Public Static Properties
		public static string Free
		{
			get
			{
				return _free;
			}
		}

		public static string Busy
		{
			get
			{
				return _busy;
			}
		}

		public static string BusyUnaivailable
		{
			get
			{
				return _busyUnaivailable;
			}
		}

		public static string BusyTentative
		{
			get
			{
				return _busyTentative;
			}
		}
		#endregion

		#region Public Properties
		public override string Value
		{
			get 
			{
				return _value;
			}
		}
		#endregion
	}
}
