/*
 * Holds the inline-encoding parameter as trimmed text and exposes the two standard values, 8BIT
 * and BASE64, as static strings.
 */
#region Usings
using System;
#endregion

namespace JalriZo.iCalendar.Parameters
{
	/// <summary>
	/// This parameter identifies the inline encoding used in a property value.
	/// 
	/// Example:
	///		;ENCODING=QUOTED-PRINTABLE
	/// </summary>
	public sealed class Encoding : Parameter
	{
		#region Private Static Fields
		private static string _eightBit = "8BIT";
		private static string _base64 = "BASE64";
		#endregion

		#region Private Fields
		/// <summary>
		/// Stored exactly as trimmed and not compared with the static values, so any encoding name
		/// is kept. It is null when the parameterless constructor is used.
		/// </summary>
		private string _value;
		#endregion

		#region Constructors
		public Encoding() : base() 
		{
			Name = Parameter.Encoding;
		}

		public Encoding( string parameterValue ) : this()
		{
			_value = parameterValue.Trim();
		}
		#endregion

		#region Public Static Properties
		public static string EightBit
		{
			get 
			{
				return _eightBit;
			}
		}

		public static string Base64
		{
			get
			{
				return _base64;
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
