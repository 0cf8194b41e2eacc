/*
 * Holds any parameter whose name Parameter.Create does not recognise, keeping both the name and
 * the value as trimmed text.
 */
#region Usings
using System;
#endregion

namespace JalriZo.iCalendar.Parameters
{
	/// <summary>
	/// Summary description for NonstandardParameter.
	/// </summary>
	public sealed class NonstandardParameter : Parameter
	{
		#region Private Fields
		private string _value = String.Empty;
		#endregion

		#region Constructors
		/// <summary>
		/// Both arguments are required and are trimmed. A null for either one throws
		/// NullReferenceException.
		/// </summary>
		public NonstandardParameter( string parameterName, string parameterValue )
		{
			Name = parameterName.Trim();
			_value = parameterValue.Trim();
		}
		#endregion

		#region Public Overridden Properties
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
