namespace JalriZo.iCalendar.Components
{
	using JalriZo.iCalendar.Properties;
	/// <summary>
	/// Summary description for Standard.
	/// </summary>
	public class Standard : DaylightSavings
	{
		/// <summary>
		/// Like Daylight, but the DaylightSavings.Standard tag selects the standard-time variant
		/// instead.
		/// </summary>
		public Standard(PropertyCollection properties) : base(DaylightSavings.Standard, properties)
		{
		}
	}
}
