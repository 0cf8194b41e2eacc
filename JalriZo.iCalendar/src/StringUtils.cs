namespace JalriZo.iCalendar
{
	using System;
	using System.Text;

	/// <summary>
	/// text helpers of the iCalendar format
	/// </summary>
	public sealed class StringUtils
	{
		private static int		_lineLength		= 75;

		private StringUtils()
		{
		}

		/// <summary>
		/// folds a content line into lines of at most 75 characters, each continuation starting with a space
		/// </summary>
		/// <param name="line">line to fold, without its ending CRLF</param>
		/// <returns>the folded line, without a trailing CRLF</returns>
		public static string FoldString(string line)
		{
			StringBuilder builder = new StringBuilder();
			int length = 0;

			foreach( char c in line )
			{
				// Folds only before a character other than CR or LF, so a break never starts a
				// continuation. The count restarts at 1 for the leading space: 160 characters give
				// 75, then 1+74, then 1+11.
				if( length == _lineLength && c != '\r' && c != '\n' )
				{
					builder.Append("\r\n ");
					length = 1;
				}
				builder.Append(c);
				// An LF inside the line starts a new count.
				length = ( c == '\n' ) ? 0 : length + 1;
			}
			return builder.ToString();
		}

		/// <summary>
		/// puts a parameter value in double quotes
		/// </summary>
		public static string Quote(string value)
		{
			return "\"" + value + "\"";
		}

		/// <summary>
		/// puts an address in double quotes
		/// </summary>
		public static string Quote(Uri uri)
		{
			return StringUtils.Quote(uri.ToString());
		}

		/// <summary>
		/// removes the double quotes around a parameter value, if it has them
		/// </summary>
		public static string Unquote(string value)
		{
			// The length check keeps a lone quote from counting as both the opening and the
			// closing one.
			if( value.Length >= 2 && value.StartsWith("\"") && value.EndsWith("\"") )
			{
				return value.Substring(1, value.Length - 2);
			}
			return value;
		}

		/// <summary>
		/// first letter upper case, the rest lower case: VEVENT gives Vevent
		/// </summary>
		public static string CapitalizeFirstLetter(string value)
		{
			// The value must not be empty, since Substring(0, 1) throws on it.
			return value.Substring(0, 1).ToUpper() + value.Substring(1).ToLower();
		}
	}
}
