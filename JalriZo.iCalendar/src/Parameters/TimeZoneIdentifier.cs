#region Usings
using System;
#endregion

namespace JalriZo.iCalendar.Parameters
{
	/// <summary>
	/// Names the time zone definition (VTIMEZONE) of a date-time value.
	/// 
	/// Example:
	///		;TZID=US-Eastern
	/// </summary>
	public sealed class TimeZoneIdentifier : Parameter
	{
		#region Private Fields
		private string _value;
		#endregion

		#region Constructors
		/// <summary>
		/// The value is only trimmed, unlike the URI parameters, so any quotes around it stay in
		/// Value.
		/// </summary>
		public TimeZoneIdentifier( string parameterValue ) : base()
		{
			Name = Parameter.TZID;
			_value = parameterValue.Trim();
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
