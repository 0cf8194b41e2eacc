/*
 * Holds the common-name parameter as trimmed text.
 */
#region Usings
using System;
#endregion

namespace JalriZo.iCalendar.Parameters
{
	/// <summary>
	/// Specifies the common name for the organizer/attendee.
	/// Example:
	///		;CN=Mr. X
	/// </summary>
	public sealed class CommonName : Parameter
	{
		#region Private Fields
		private string _value;
		#endregion

		#region Constructors
		public CommonName() : base() 
		{
			Name = Parameter.CommonName;
			// Starts as an empty string rather than null, so Value never returns null.
			_value = String.Empty;
		}

		public CommonName( string parameterValue ) : this()
		{
			// Trimming turns " Mr. X " into "Mr. X".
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
