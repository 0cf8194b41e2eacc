namespace JalriZo.iCalendar.Components
{
	using JalriZo.iCalendar.Properties;
	/// <summary>
	/// Summary description for Daylight.
	/// </summary>
	public class Daylight : DaylightSavings
	{
		/// <summary>
		/// Tags the component with DaylightSavings.Daylight and hands the properties straight to
		/// the base.
		/// </summary>
		public Daylight(PropertyCollection properties) : base(DaylightSavings.Daylight, properties)
		{
		}
	}
}
