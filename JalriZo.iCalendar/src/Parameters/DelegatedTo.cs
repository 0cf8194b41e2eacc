/*
 * Holds the delegated-to parameter as a collection of URIs, either parsed from text or supplied as
 * a list.
 */
#region Usings
using System;
#endregion

namespace JalriZo.iCalendar.Parameters
{
	/// <summary>
	/// Identifies the calendar user (Attendee) that is delegated participation
	/// in a calendar component.
	/// </summary>
	public sealed class DelegatedTo : Parameter
	{
		#region Private Fields
		private UriCollection _delegators;
		#endregion

		#region Constructors
		public DelegatedTo() : base()
		{
			Name = Parameter.DelegatedTo;
		}

		public DelegatedTo( string parameterValue ) : this() 
		{
			_delegators = new UriCollection();
			// Each comma-separated piece is trimmed, unquoted and parsed into a Uri, and the split
			// ignores quoting. Any invalid piece throws UriFormatException, so no object is
			// returned.
			foreach( string delegator in parameterValue.Split(',') )
			{
				_delegators.Add(new Uri(StringUtils.Unquote(delegator.Trim())));
			}
		}

		public DelegatedTo( UriCollection delegatorList ) : this() 
		{
			_delegators = delegatorList;
		}
		#endregion

		#region Public Properties
		public override string Value
		{
			get
			{
				return _delegators.ToString();
			}
		}

		public UriCollection Delegators
		{
			get
			{
				return _delegators;
			}
		}
		#endregion
	}
}
