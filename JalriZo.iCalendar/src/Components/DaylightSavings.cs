namespace JalriZo.iCalendar.Components
{
	using JalriZo.iCalendar.Properties;

	/// <summary>
	/// base of the STANDARD and DAYLIGHT sub-components of a VTIMEZONE
	/// </summary>
	public abstract class DaylightSavings : Component
	{
		/// <summary>
		/// Create compares these with ordinal Equals, so sub-component names must arrive uppercase.
		/// </summary>
		private static string	_standard		= "STANDARD";
		private static string	_daylight		= "DAYLIGHT";

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="name">Standard or Daylight</param>
		/// <param name="properties">properties of this component</param>
		protected DaylightSavings(string name, PropertyCollection properties) : base(name, properties)
		{
		}

		public static string Standard
		{
			get
			{
				return DaylightSavings._standard;
			}
		}

		public static string Daylight
		{
			get
			{
				return DaylightSavings._daylight;
			}
		}

		/// <summary>
		/// no typed members to fill: DTSTART, TZOFFSETTO, TZOFFSETFROM and TZNAME stay in Properties
		/// </summary>
		public override void ToBindable()
		{
		}

		public override void Validate(bool validateAll)
		{
			// 'dtstart', 'tzoffsetto' and 'tzoffsetfrom' are required, but must not occur more than once
			Property.ValidateOnlyOne(Property.DateTimeStart, this.Properties);
			// The count checks run before per-property validation, so a missing or repeated
			// property is reported first.
			Property.ValidateOnlyOne(Property.TimeZoneOffsetTo, this.Properties);
			Property.ValidateOnlyOne(Property.TimeZoneOffsetFrom, this.Properties);

			if( validateAll )
			{
				// When validateAll is false, only the property counts are checked.
				this.ValidateProperties();
			}
		}
	}
}
