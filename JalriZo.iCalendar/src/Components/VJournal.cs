/*
 * Describes a VJOURNAL component. Its Validate throws a ValidationException when any of thirteen
 * properties occurs more than once, and it checks the remaining properties only when validateAll
 * is true.
 */
#region Usings
using JalriZo.iCalendar.Properties;
#endregion

namespace JalriZo.iCalendar.Components
{
	public sealed class VJournal : CalendarComponent
	{

		#region Constructors
		public VJournal( PropertyCollection properties ) :
			base( Component.VJournal, properties )
		{
		}
		#endregion

		#region Public Methods
		public override void Validate(bool validateAll)
		{

			// DTEND, DURATION, GEO, LOCATION, PRIORITY and TRANSP are not in this list, so repeats
			// of them are not rejected by these checks. A journal with no properties at all passes
			// this part.
			Property.ValidateOneOrLess(Property.Classification, Properties);
			Property.ValidateOneOrLess(Property.Created, Properties);
			Property.ValidateOneOrLess(Property.Description, Properties);
			Property.ValidateOneOrLess(Property.DateTimeStart, Properties);
			Property.ValidateOneOrLess(Property.DateTimeStamp, Properties);
			Property.ValidateOneOrLess(Property.LastModified, Properties);
			Property.ValidateOneOrLess(Property.Organizer, Properties);
			Property.ValidateOneOrLess(Property.RecurrenceID, Properties);
			Property.ValidateOneOrLess(Property.SequenceNumber, Properties);
			Property.ValidateOneOrLess(Property.Status, Properties);
			Property.ValidateOneOrLess(Property.Summary, Properties);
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
