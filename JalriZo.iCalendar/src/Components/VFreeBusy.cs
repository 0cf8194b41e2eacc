/*
 * Describes a VFREEBUSY component whose Validate rejects a second copy of any of eight properties.
 * It checks the remaining properties only when validateAll is set.
 */
#region Usings
using JalriZo.iCalendar.Properties;
#endregion

namespace JalriZo.iCalendar.Components
{
	public sealed class VFreeBusy : CalendarComponent
	{

		#region Constructors
		public VFreeBusy( PropertyCollection properties ) :
			base( Component.VFreeBusy, properties )
		{
		}
		#endregion

		#region Public Methods
		public override void Validate(bool validateAll)
		{

			Property.ValidateOneOrLess(Property.Contact, Properties);
			Property.ValidateOneOrLess(Property.DateTimeStart, Properties);
			Property.ValidateOneOrLess(Property.DateTimeEnd, Properties);
			// DTEND and DURATION are counted separately here, so unlike VEvent a free/busy
			// component may hold one of each.
			Property.ValidateOneOrLess(Property.Duration, Properties);
			Property.ValidateOneOrLess(Property.DateTimeStamp, Properties);
			Property.ValidateOneOrLess(Property.Organizer, Properties);
			Property.ValidateOneOrLess(Property.UniqueIdentifier, Properties);
			Property.ValidateOneOrLess(Property.URL, Properties);

			// validate all the remaining properties as well
			if(validateAll)
			{
				ValidateProperties();
			}
		}
		#endregion
	}
}
