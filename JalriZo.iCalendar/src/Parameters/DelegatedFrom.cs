/*
 * Holds the delegated-from parameter as a collection of URIs. The collection is either parsed from
 * a comma-separated list or supplied ready-made.
 */
#region Usings
using System;
#endregion

namespace JalriZo.iCalendar.Parameters
{
	/// <summary>
	/// Identifies the calendar user (Attendee) that delegates its 
	/// participation in the calendar component.
	/// </summary>
	public sealed class DelegatedFrom : Parameter
	{
		#region Private Fields
		private UriCollection _delegators;
		#endregion

		#region Constructors
		public DelegatedFrom() : base()
		{
			Name = Parameter.DelegatedFrom;
		}

		public DelegatedFrom( string parameterValue ) : this() 
		{
			_delegators = new UriCollection();
			// Splits on every comma, including any inside quotes, then trims, unquotes and parses
			// each piece. A single piece that is not an absolute URI makes the whole constructor
			// throw.
			foreach( string delegator in parameterValue.Split(',') )
			{
				_delegators.Add(new Uri(StringUtils.Unquote(delegator.Trim())));
			}
		}

		public DelegatedFrom( UriCollection delegatorList ) : this() 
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
