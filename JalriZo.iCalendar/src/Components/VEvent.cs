/*
 * Describes a VEVENT component and writes it back out. Validate rejects repeated single-use
 * properties and an event holding both DTEND and DURATION, and it checks the remaining properties
 * only when validateAll is true. ToString writes the begin line, then the properties, then the
 * attendees that are not already among them, then any alarms, and ends with the end line. The
 * alarms are stored as given and are only read when writing the text.
 */
#region Usings
using System;
using System.Text;
using JalriZo.iCalendar.Properties;
#endregion

namespace JalriZo.iCalendar.Components
{
	public sealed class VEvent : CalendarComponent
	{

		#region Private Fields
		/// <summary>
		/// Nested alarm components. This is null when the one-argument constructor is used, and
		/// ToString then writes nothing in their place.
		/// </summary>
		private ComponentCollection _alarms;
		#endregion

		#region Constructors
		public VEvent( PropertyCollection properties ) :
			this( properties, null )
		{
		}

		public VEvent( PropertyCollection properties, ComponentCollection alarms ) :
			base( Component.VEvent, properties )
		{
			_alarms = alarms;
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Absent properties pass, because ValidateOneOrLess rejects only counts above one. The
		/// checks run in list order, so the exception names the first repeated property in that
		/// order.
		/// </summary>
		public override void Validate(bool validateAll)
		{

			Property.ValidateOneOrLess(Property.Classification, Properties);
			Property.ValidateOneOrLess(Property.Created, Properties);
			Property.ValidateOneOrLess(Property.Description, Properties);
			Property.ValidateOneOrLess(Property.DateTimeStart, Properties);
			Property.ValidateOneOrLess(Property.GEO, Properties);
			Property.ValidateOneOrLess(Property.LastModified, Properties);
			Property.ValidateOneOrLess(Property.Location, Properties);
			Property.ValidateOneOrLess(Property.Organizer, Properties);
			Property.ValidateOneOrLess(Property.Priority, Properties);
			Property.ValidateOneOrLess(Property.DateTimeStamp, Properties);
			Property.ValidateOneOrLess(Property.SequenceNumber, Properties);
			Property.ValidateOneOrLess(Property.Status, Properties);
			Property.ValidateOneOrLess(Property.Summary, Properties);
			Property.ValidateOneOrLess(Property.TimeTransparency, Properties);
			Property.ValidateOneOrLess(Property.UniqueIdentifier, Properties);
			Property.ValidateOneOrLess(Property.URL, Properties);
			Property.ValidateOneOrLess(Property.RecurrenceID, Properties);

			// DTEND alone or DURATION alone passes, but the two together throw even if each occurs
			// only once.
			if((Properties.FindPropertyByName(Property.DateTimeEnd) != null)
				&& (Properties.FindPropertyByName(Property.Duration) != null))
			{
				throw new ValidationException("Properties: "+Property.DateTimeEnd+","+Property.Duration+" may not occur in the same VEvent");
			}

			// validate all the remaining properties as well
			if(validateAll)
			{
				ValidateProperties();
			}
		}

		/// <summary>
		/// the properties, then the attendees added to Attendees, then the alarms
		/// </summary>
		public override string ToString()
		{
			StringBuilder attendees = new StringBuilder();
			foreach(Attendee attendee in Attendees)
			{
				// ToBindable copies ATTENDEE properties into Attendees: those are written once
				if(!Properties.Contains(attendee))
				{
					attendees.Append(attendee.ToString());
				}
			}

			// The name fills {1} twice, so the begin and end lines always name the same component.
			return String.Format("{0}:{1}\r\n{2}{3}{4}{5}:{1}\r\n",
				Component.Begin,
				Name,
				Properties.ToString(),
				attendees.ToString(),
				_alarms != null ? _alarms.ToString() : String.Empty,
				Component.End);
		}
		#endregion
	}
}
