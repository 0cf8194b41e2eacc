/*
 * Holds the directory-entry parameter as a Uri, either parsed from text or given directly, and
 * quotes it when the value is read.
 */
#region Usings
using System;
#endregion

namespace JalriZo.iCalendar.Parameters
{
	/// <summary>
	/// Specifies a reference to a directory entry associated with the calendar user.
	/// </summary>
	public sealed class DirectoryEntry : Parameter
	{
		#region Private Fields
		private Uri _uri;
		#endregion

		#region Constructors
		public DirectoryEntry() : base() 
		{
			Name = Parameter.DirectoryEntry;
		}

		public DirectoryEntry( string parameterValue ) : this() 
		{
			// The text is trimmed and passed through StringUtils.Unquote before parsing. A
			// relative or malformed URI throws UriFormatException.
			_uri = new Uri(StringUtils.Unquote(parameterValue.Trim()));
		}

		public DirectoryEntry( Uri uri ) : this() 
		{
			_uri = uri;
		}
		#endregion

		#region Public Properties
		public override string Value
		{
			get
			{
				return StringUtils.Quote(_uri);
			}
		}

		public Uri Uri
		{
			get
			{
				return _uri;
			}
		}
		#endregion
	}
}
