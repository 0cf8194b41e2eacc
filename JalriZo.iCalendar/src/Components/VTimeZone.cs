/*
 * Models an iCalendar time zone component as a property list plus a collection of standard and
 * daylight subcomponents. An instance comes either from a property and component collection passed
 * to the constructor, or from CreateTimeZone, which builds one STANDARD subcomponent from a
 * System.TimeZone and adds one DAYLIGHT subcomponent when that zone shifts for daylight saving.
 * ToBindable copies the recognised entries of the generic Properties list into the typed fields,
 * so those fields stay null until it runs or a setter is used. Validate checks how many times each
 * property appears and that at least one subcomponent exists. ToString writes the properties and
 * then the subcomponents between the begin and end markers.
 */
#region Usings
using System;
using JalriZo.iCalendar.Properties;
using JalriZo.iCalendar.Parameters;
#endregion

namespace JalriZo.iCalendar.Components
{
	public class VTimeZone : Component
	{
		#region Private Fields
		
	    /// <summary>
	    /// Holds the subcomponents given to the constructor. Validate and ToString read it
	    /// directly, and CreateTimeZone fills it with Standard and Daylight entries.
	    /// </summary>
	    private ComponentCollection _types;

		private JalriZo.iCalendar.Properties.TimeZoneIdentifier _tzid;
		private LastModified _dateLastModified;
		private URL _url;
		private NonstandardPropertyCollection _nonstandardProperties;
		#endregion

		#region Private Static Fields
		/// <summary>
		/// These name strings are exposed through the static TimeZoneID, LastModified and
		/// TimeZoneURL properties below.
		/// </summary>
		private static string _timeZoneID = "TZID";
		private static string _lastModified = "LAST-MOD";
		private static string _timeZoneURL = "TZURL";
		#endregion

		#region Constructors
		/// <summary>
		/// Stores the subcomponent collection as given. The typed fields start null and are filled
		/// only by ToBindable or by the setters.
		/// </summary>
		public VTimeZone( PropertyCollection properties, ComponentCollection components) :
			base( Component.VTimeZone, properties)
		{
			_types = components;
			
			// initialize other variables
			_tzid = null;
			_dateLastModified = null;
			_url = null;
			_nonstandardProperties = null;
		}
		#endregion

		#region Public Properties

		

		/// <summary>
		/// Defines the TimeZoneIdentifier for this component.
		/// </summary>
		public JalriZo.iCalendar.Properties.TimeZoneIdentifier TZID
		{
			get 
			{
				return _tzid;
			}
			set
			{
				_tzid = value;
			}
		}

		/// <summary>
		/// Defines the DateLastModified for this component.
		/// </summary>
		public LastModified DateLastModified
		{
			get
			{
				return _dateLastModified;
			}
			set
			{
				_dateLastModified = value;
			}
		}

		/// <summary>
		/// Defines the URL for this component.
		/// </summary>
		public URL URL
		{
			get
			{
				return _url;
			}
			set
			{
				_url = value;
			}
		}

		public NonstandardPropertyCollection NonstandardProperties
		{
			get 
			{ 
				// The collection is created on first read, so ToBindable can add to it without
				// checking for null first.
				if(_nonstandardProperties == null)
				{
					_nonstandardProperties = new NonstandardPropertyCollection();
				}
				return _nonstandardProperties;
			}
		}

		public ComponentCollection Types
		{
			get
			{
				return _types;
			}
		}

		public static string TimeZoneID
		{
			get
			{
				return _timeZoneID;
			}
		}

		public static string LastModified
		{
			get
			{
				return _lastModified;
			}
		}

		public static string TimeZoneURL
		{
			get
			{
				return _timeZoneURL;
			}
		}

		public static VTimeZone Default
		{
			get
			{
				// Builds a new component from the machine's current zone on every read, using the
				// daylight-saving dates of the current year.
				return TimeZone(System.TimeZone.CurrentTimeZone);
			}
		}

		#endregion

		#region Public Methods
		public override void Validate(bool validateAll)
		{

			// Exactly one TZID is required, and the last-modified and URL properties may each
			// appear at most once. Any failure throws ValidationException before the subcomponent
			// check runs.
			Property.ValidateOnlyOne(Property.TimeZoneIdentifier, Properties);
			Property.ValidateOneOrLess(Property.LastModified, Properties);
			Property.ValidateOneOrLess(Property.TimeZoneURL, Properties);

			// Either kind of subcomponent satisfies this rule. Only a collection with neither kind
			// throws.
			if(_types.FindComponentByName(DaylightSavings.Standard) == null
				&& _types.FindComponentByName(DaylightSavings.Daylight) == null)
			{
				throw new ValidationException("SubComponents: "+DaylightSavings.Standard+","+DaylightSavings.Daylight+" must be specified at least once!");
			}

			// validate all the remaining properties as well
			if(validateAll)
			{
				ValidateProperties();
			}


		}

		public override string ToString()
		{
			if(_types != null)
			{
				// The component name fills both the begin line and the end line, and the
				// subcomponents follow all the properties.
				return String.Format("{0}:{1}\r\n{2}{3}{4}:{1}\r\n",
					Component.Begin,
					Name,
					Properties.ToString(),
					_types.ToString(),
					Component.End);
			}
			// When there is no subcomponent collection, the base rendering is used instead.
			return base.ToString ();
		}

		public override void ToBindable()
		{
			// Matches each property by name and casts it to the typed field. If a name repeats,
			// the last property wins, and an object of another type under a matching name throws
			// InvalidCastException.
			foreach(Property prop in this.Properties)
			{
				if(prop.Name == Property.TimeZoneIdentifier)
				{
					TZID = (JalriZo.iCalendar.Properties.TimeZoneIdentifier)prop;
				}
				else if(prop.Name == Property.LastModified)
				{
					DateLastModified = (LastModified)prop;
				}
				else if(prop.Name == Property.URL)
				{
					URL = (URL)prop;
				}
				else if(prop.Name.IndexOf("X-") >= 0)
				{
					// A name that contains "X-" at any position is collected here.
					NonstandardProperties.Add((NonstandardProperty)prop);
				}
			}
		}

		public static VTimeZone TimeZone(TimeZone tz)
		{
			return CreateTimeZone(tz);
		}

		#endregion

		#region Private Methods
		/// <summary>
		/// The zone's standard name serves both as the TZID value and as the name of the STANDARD
		/// subcomponent. All offsets are passed as tick counts.
		/// </summary>
		private static VTimeZone CreateTimeZone(TimeZone tz)
		{
			JalriZo.iCalendar.Properties.TimeZoneIdentifier tzid = new JalriZo.iCalendar.Properties.TimeZoneIdentifier(null, tz.StandardName);
			
			PropertyCollection props = new PropertyCollection();
			props.Add(tzid);

			// set up the standard timezone: it starts where daylight saving ends
			TimeZoneName tzname1 = new TimeZoneName(new ParameterCollection(), tz.StandardName);
			// STANDARD starts at the instant this year's daylight saving ends. Its offset-to value
			// is the zone's UTC offset at that instant, and its offset-from value adds the
			// daylight delta. For example, an offset of 1 hour with a delta of 1 hour gives an
			// offset-to of 1h and an offset-from of 2h, both in ticks.
			DateTimeStart dtstart = new DateTimeStart(new ParameterCollection(), tz.GetDaylightChanges(DateTime.Now.Year).End);
			TimeZoneOffsetTo to = new TimeZoneOffsetTo(new ParameterCollection(), tz.GetUtcOffset(dtstart.DateTime).Ticks);
			TimeZoneOffsetFrom from = new TimeZoneOffsetFrom(null, tz.GetUtcOffset(dtstart.DateTime).Ticks + tz.GetDaylightChanges(dtstart.DateTime.Year).Delta.Ticks);

			PropertyCollection props1 = new PropertyCollection();
			props1.Add(tzname1);
			props1.Add(dtstart);
			props1.Add(to);
			props1.Add(from);

			ComponentCollection coll = new ComponentCollection();
			coll.Add(new Standard(props1));

			// set up the daylight timezone
			if(tz.GetDaylightChanges(dtstart.DateTime.Year).Delta != TimeSpan.Zero)
			{
				// This is reached only when the daylight delta is non-zero, so a zone that does
				// not shift gets only the STANDARD subcomponent. The name is the standard name
				// with " (DST)" appended.
				TimeZoneName tzname2 = new TimeZoneName(new ParameterCollection(), tz.StandardName + " (DST)");
				// DAYLIGHT starts at the beginning of this year's daylight saving and mirrors the
				// standard offsets. In the example above, its offset-to is 2h and its offset-from
				// is 1h.
				DateTimeStart dtstart2 = new DateTimeStart(new ParameterCollection(), tz.GetDaylightChanges(DateTime.Now.Year).Start);
				TimeZoneOffsetTo to2 = new TimeZoneOffsetTo(new ParameterCollection(), tz.GetUtcOffset(dtstart.DateTime).Ticks + tz.GetDaylightChanges(dtstart.DateTime.Year).Delta.Ticks);
				TimeZoneOffsetFrom from2 = new TimeZoneOffsetFrom(null, tz.GetUtcOffset(dtstart.DateTime).Ticks);

				PropertyCollection props2 = new PropertyCollection();
				props2.Add(tzname2);
				props2.Add(dtstart2);
				props2.Add(to2);
				props2.Add(from2);

				coll.Add(new Daylight(props2));
			}

			


			return new VTimeZone(props, coll);
		}
		#endregion
	}
}
