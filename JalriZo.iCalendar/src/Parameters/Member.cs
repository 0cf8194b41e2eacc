/*
 * Holds the member parameter as a collection of group URIs, either parsed from text or supplied as
 * a list.
 */
#region Usings
using System;
#endregion

namespace JalriZo.iCalendar.Parameters
{
	/// <summary>
	/// Specifies the groups or list membership for the calendar user (Attendee) specified
	/// by the property.
	/// </summary>
	public sealed class Member : Parameter
	{
		#region Private Fields
		private UriCollection _groups;
		#endregion

		#region Constructors
		public Member() : base()
		{
			Name = Parameter.Member;
		}

		public Member( string parameterValue ) : this()
		{
			_groups = new UriCollection();
			// Each comma-separated entry is trimmed, unquoted and parsed into a Uri, in order. An
			// entry that is not an absolute URI throws UriFormatException.
			foreach( string group in parameterValue.Split(',') )
			{
				_groups.Add(new Uri(StringUtils.Unquote(group.Trim())));
			}
		}

		public Member( UriCollection groups ) : this() 
		{
			_groups = groups;
		}
		#endregion

		#region Public Properties
		public UriCollection Groups
		{
			get
			{
				return _groups;
			}
		}

		public override string Value
		{
			get 
			{
				return _groups.ToString();
			}
		}
		#endregion
	}
}
