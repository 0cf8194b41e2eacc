/*
 * Holds the alternate-text parameter as a Uri, either parsed from text or given directly, and
 * quotes it again when its value is read.
 */
#region Usings
using System;
#endregion

namespace JalriZo.iCalendar.Parameters
{
	/// <summary>
	/// Specifies an alternate text representation for the property value.
	/// </summary>
	public sealed class AlternateTextRepresentation : Parameter
	{
		#region Private Fields
		private Uri _uri;
		#endregion

		#region Constructors
		public AlternateTextRepresentation() : base() 
		{
			Name = Parameter.AlternateText;
		}

		public AlternateTextRepresentation( string parameterValue ) : this() 
		{
			// The text is trimmed and passed through StringUtils.Unquote before parsing. Text that
			// is not an absolute URI makes the Uri constructor throw UriFormatException.
			_uri = new Uri(StringUtils.Unquote(parameterValue.Trim()));
		}

		public AlternateTextRepresentation( Uri uri ) : this()
		{
			_uri = uri;
		}
		#endregion

		#region Public Properties
		public Uri URI
		{
			get
			{
				return _uri;
			}
		}

		public override string Value
		{
			get
			{
				return StringUtils.Quote(_uri);
			}
		}
		#endregion
	}
}
