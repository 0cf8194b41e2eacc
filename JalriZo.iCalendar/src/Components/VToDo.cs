/*
 * Represents an iCalendar to-do component as a generic property list, inherited from
 * CalendarComponent, plus an optional alarm collection. ToBindable first lets the base class bind
 * its shared fields. It then copies the to-do-specific entries into typed fields: completion time,
 * location, geo position, priority, percent complete and end time. Validate enforces how often
 * each property may appear and forbids a due date together with a duration. ToString writes the
 * properties and then the alarms between the begin and end markers.
 */
#region Usings
using System.ComponentModel;
using JalriZo.iCalendar.Properties;
using JalriZo.iCalendar.Parameters;
#endregion

namespace JalriZo.iCalendar.Components
{
	public sealed class VToDo : CalendarComponent
	{

		#region Private Fields
		private Completed _completed;
		/// <summary>
		/// Holds the alarm subcomponents. It may be null, in which case ToString writes nothing for
		/// alarms.
		/// </summary>
		private ComponentCollection _alarms;

		private GEO _geo;
		private Location _location;
		private PercentComplete _percentComplete;
		private Priority _priority;

		#region Nontrivial Fields
		private DateTimeEnd _dateTimeEnd;
		private ResourceCollection _resources;
		#endregion

		#endregion

		#region Constructors
		/// <summary>
		/// Builds a to-do without alarms by passing null to the two-argument constructor.
		/// </summary>
		public VToDo( PropertyCollection properties ) :
			this( properties, null )
		{
		}

		/// <summary>
		/// The typed fields start null and are filled only by ToBindable or by the setters. Reading
		/// them before binding gives null even when Properties holds the value.
		/// </summary>
		public VToDo( PropertyCollection properties, ComponentCollection alarms ) :
			base( Component.VToDo, properties) 
		{
			_alarms = alarms;
			// initialize all the local variables
			_completed = null;
			_geo = null;
			_location = null;
			_percentComplete = null;
			_priority = null;

			#region Nontrivial Properties
			_dateTimeEnd = null;
			_resources = null;
			#endregion
		}
		#endregion

		#region Public Properties

		/// <summary>
		/// Defines the Completed time for this component.
		/// </summary>
		public Completed Completed
		{
			get 
			{
				return _completed;
			}
			set
			{
				_completed = value;
			}
		}

		/// <summary>
		/// Defines the GEO for this component.
		/// </summary>
		public GEO GEO
		{
			get
			{
				return _geo;
			}
			set
			{
				_geo = value;
			}
		}

		/// <summary>
		/// Defines the Location for this component.
		/// </summary>
		public Location Location
		{
			get
			{
				return _location;
			}
			set
			{
				_location = value;
			}
		}

		/// <summary>
		/// Defines the Priority for this component.
		/// </summary>
		public Priority Priority
		{
			get
			{
				return _priority;
			}
			set
			{
				_priority = value;
			}
		}

		/// <summary>
		/// Defines the PercentComplete for this component.
		/// </summary>
		public PercentComplete PercentComplete
		{
			get
			{
				return _percentComplete;
			}
			set
			{
				_percentComplete = value;
			}
		}

		/// <summary>
		/// Defines the DateTimeEnd time for this event
		/// </summary>
		public DateTimeEnd DateTimeEnd
		{
			get
			{
				return _dateTimeEnd;
			}
			set
			{
				_dateTimeEnd = value;
			}
		}

		public ResourceCollection Resources
		{
			get
			{
				return _resources;
			}
		}
		#endregion
		#region Public Methods
		public override void ToBindable()
		{

			// The base binding runs first, so the shared fields are set before the to-do-specific
			// ones below.
			base.ToBindable ();

			// Each match overwrites its field, so when a name repeats the last property wins. An
			// object of another type stored under a matching name throws InvalidCastException.
			foreach(Property prop in this.Properties)
			{
				if(prop.Name == Property.GEO)
				{
					GEO = (GEO)prop;
				}
				else if(prop.Name == Property.Completed)
				{
					Completed = (Completed)prop;
				}
				else if(prop.Name == Property.PercentComplete)
				{
					PercentComplete = (PercentComplete)prop;
				}
				else if(prop.Name == Property.Priority)
				{
					Priority = (Priority)prop;
				}
				else if(prop.Name == Property.Location)
				{
					Location = (Location)prop;
				}
				else if(prop.Name == Property.DateTimeEnd)
				{
					DateTimeEnd = (DateTimeEnd)prop;
				}
			}
		}

		/// <summary>
		/// the properties, then the alarms
		/// </summary>
		public override string ToString()
		{
			// The component name is written on both the begin and end lines. A null alarm
			// collection becomes an empty string, so the end line follows the properties directly.
			return string.Format("{0}:{1}\r\n{2}{3}{4}:{1}\r\n",
				Component.Begin,
				Name,
				Properties.ToString(),
				_alarms != null ? _alarms.ToString() : string.Empty,
				Component.End);
		}

		public override void Validate(bool validateAll)
		{

			// Each of these eighteen properties may appear at most once. The first one that
			// repeats throws ValidationException, and the remaining checks do not run.
			Property.ValidateOneOrLess(Property.Classification, Properties);
			Property.ValidateOneOrLess(Property.Completed, Properties);
			Property.ValidateOneOrLess(Property.Created, Properties);
			Property.ValidateOneOrLess(Property.Description, Properties);
			Property.ValidateOneOrLess(Property.DateTimeStamp, Properties);
			Property.ValidateOneOrLess(Property.DateTimeStart, Properties);
			Property.ValidateOneOrLess(Property.GEO, Properties);
			Property.ValidateOneOrLess(Property.LastModified, Properties);
			Property.ValidateOneOrLess(Property.Location, Properties);
			Property.ValidateOneOrLess(Property.Organizer, Properties);
			Property.ValidateOneOrLess(Property.PercentComplete, Properties);
			Property.ValidateOneOrLess(Property.Priority, Properties);
			Property.ValidateOneOrLess(Property.RecurrenceID, Properties);
			Property.ValidateOneOrLess(Property.SequenceNumber, Properties);
			Property.ValidateOneOrLess(Property.Status, Properties);
			Property.ValidateOneOrLess(Property.Summary, Properties);
			Property.ValidateOneOrLess(Property.UniqueIdentifier, Properties);
			Property.ValidateOneOrLess(Property.URL, Properties);

			// A due date and a duration cannot appear together. Either one alone passes, and so
			// does having neither.
			if((Properties.FindPropertyByName(Property.DateTimeDue) != null)
				&& (Properties.FindPropertyByName(Property.Duration) != null))
			{
				throw new ValidationException("Properties: "+Property.DateTimeDue+","+Property.Duration+" may not occur in the same VToDo");
			}


			// validate all the remaining properties as well
			if(validateAll)
			{
				// Full per-property validation runs only when requested, and only after all the
				// checks above have passed.
				ValidateProperties();
			}
		}
		#endregion
	}
}
