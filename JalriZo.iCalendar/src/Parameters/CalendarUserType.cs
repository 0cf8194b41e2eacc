/*
 * Holds the calendar user type parameter and exposes its five standard values as static strings.
 */
#region Usings
using System;
#endregion

namespace JalriZo.iCalendar.Parameters
{
	/// <summary>
	///  Identifies the type of calendar user specified by the property.
	/// Applies to the Attendee property.
	/// 
	/// Example:
	/// ;CUTYPE=GROUP
	/// </summary>
	public sealed class CalendarUserType : Parameter
	{
		#region Private Static Fields
		private static string _individual = "INDIVIDUAL";
		private static string _group = "GROUP";
		private static string _resource = "RESOURCE";
		private static string _room = "ROOM";
		private static string _unknown = "UNKNOWN";
		#endregion

		#region Private Fields
		/// <summary>
		/// Holds the trimmed text from the constructor exactly as given. It is not checked against
		/// the five constants, so any other value is accepted. It stays null when the parameterless
		/// constructor is used.
		/// </summary>
		private string _value;
		#endregion

		#region Constructors
		public CalendarUserType() : base()
		{
			Name = Parameter.CalendarUserType;
		}

		public CalendarUserType( string parameterValue ) : this()
		{
			// Leading and trailing whitespace is dropped, so " GROUP " becomes "GROUP". A null
			// argument throws NullReferenceException.
			_value = parameterValue.Trim();
		}
		#endregion

		#region Public Static Properties
		public static string Individual
		{
			get
			{
				return _individual;
			}
		}

		public static string Group
		{
			get
			{
				return _group;
			}
		}

		public static string Resource
		{
			get 
			{
				return _resource;
			}
		}

		public static string Room
		{
			get
			{
				return _room;
			}
		}

		public static string Unknown 
		{
			get
			{
				return _unknown;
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
