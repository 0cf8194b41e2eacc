#region Usings
using System;
#endregion

namespace JalriZo.iCalendar.Parameters
{
	/// <summary>
	/// This parameter can be specified on properties that are used to
	/// reference an object. The format type can be used to specify
	/// the content type of the referenced object.
	/// 
	/// Example:
	///		;FMTTYPE=application/binary
	/// </summary>
	public sealed class FormatType : Parameter
	{
		#region Private Fields
		private string _value;
		#endregion

		#region Constructors
		/// <summary>
		/// Value stays null when built this way.
		/// </summary>
		public FormatType() : base() 
		{
			Name = Parameter.FormatType;
		}

		/// <summary>
		/// Only trimmed, e.g. " application/binary " becomes "application/binary"; null throws
		/// NullReferenceException.
		/// </summary>
		public FormatType( string parameterValue ) : this()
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
