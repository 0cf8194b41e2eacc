#region Usings
using System;
#endregion


namespace JalriZo.iCalendar.Parameters
{
	/// <summary>
	/// Identifies the language of the text in the parameter value.
	/// 
	/// Example:
	///		;LANGUAGE=us-EN //American Enligh
	/// </summary>
	public sealed class Language : Parameter
	{
		#region Private Fields
		private string _value;
		#endregion

		#region Constructors
		public Language() : base() 
		{
			Name = Parameter.Language;
		}

		/// <summary>
		/// Only trimmed, e.g. " en-US " becomes "en-US", with no tag check. Null throws
		/// NullReferenceException.
		/// </summary>
		public Language( string parameterValue ) : this()
		{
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
