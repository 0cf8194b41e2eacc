/*
 * Holds the name and raw property collection shared by every calendar component, and renders them
 * as iCalendar text, RDF or XML. Subclasses fill their typed fields through ToBindable and enforce
 * their rules through Validate(bool); Validate() always asks for the full check, which in VAlarm
 * ends by calling ValidateProperties on each property. Create maps an upper-case component name to
 * the matching subclass, and its three-argument overload handles components that carry nested
 * components.
 */
namespace JalriZo.iCalendar.Components
{
	using System;
	using System.Text;
	using JalriZo.iCalendar.Properties;

	/// <summary>
	/// Summary description for Component.
	/// </summary>
	public abstract class Component
	{
		private static string	_begin			= "BEGIN";
		private static string	_end			= "END";

		// auto convert these strings
		private static string	_vevent			= "Vevent".ToUpper();
		private static string	_vtodo			= "Vtodo".ToUpper();
		private static string	_vjournal		= "Vjournal".ToUpper();
		private static string	_vfreebusy		= "Vfreebusy".ToUpper();
		private static string	_vtimezone		= "Vtimezone".ToUpper();
		private static string	_valarm			= "Valarm".ToUpper();

		private string				_name;
		private PropertyCollection	_properties;
		/// <summary>
		/// CalendarComponent.ToBindable passes this count to Recurrence.GenerateRecurrenceDates
		/// once for each recurrence rule; the constructor sets it to 31.
		/// </summary>
		private int					_totalDatesToGenerate;

		public abstract void ToBindable();

		public abstract void Validate(Boolean validateAll);

		public Component(string name, PropertyCollection properties)
		{
			this._name						= name;
			this._properties				= properties;
			this._totalDatesToGenerate		= 31;
		}

		public string Name
		{
			get
			{
				// The stored name keeps its original case and only the getter and serializers
				// change it, so FindComponentByName must be given an upper-case name to match.
				return this._name.ToUpper();
			}
		}

		public PropertyCollection Properties
		{
			get
			{
				return this._properties;
			}
		}
		
		public static string Begin
		{
			get
			{
				return Component._begin;
			}
		}

		public static string End
		{
			get
			{
				return Component._end;
			}
		}

		public static string VEvent
		{
			get
			{
				return Component._vevent;
			}
		}

		public static string VToDo
		{
			get
			{
				return Component._vtodo;
			}
		}

		public static string VJournal
		{
			get
			{
				return Component._vjournal;
			}
		}

		public static string VFreeBusy
		{
			get
			{
				return Component._vfreebusy;
			}
		}

		public static string VTimeZone
		{
			get
			{
				return Component._vtimezone;
			}
		}

		public static string VAlarm
		{
			get
			{
				return Component._valarm;
			}
		}

		public int TotalDatesToGenerate
		{
			get
			{
				return this._totalDatesToGenerate;
			}
			set
			{
				// Zero is accepted; only negative counts throw.
				if( value < 0 )
				{
					throw new ArgumentOutOfRangeException("Invalid value for TotalDatesToGenerate! Only positive values");
				}
				this._totalDatesToGenerate	= value;
			}
		}

		public override string ToString()
		{
			// For the name "vevent" this yields "BEGIN:VEVENT\r\n", then the properties' own text
			// unchanged, then "END:VEVENT\r\n".
			return string.Format("{0}:{1}\r\n{2}{3}:{4}\r\n", _begin, this._name.ToUpper(), this._properties.ToString(), _end, this._name.ToUpper() );
		}

		public string ToRDF()
		{
			StringBuilder builder = new StringBuilder();

			builder.Append( string.Format("<component>\n<{0}>\n", StringUtils.CapitalizeFirstLetter(this._name)) );

			// With a null property collection the output still has the opening and closing
			// elements.
			if( this._properties != null )
			{
				builder.Append( this._properties.ToRDF() );
			}

			builder.Append( string.Format("</{0}>\n</component>\n", StringUtils.CapitalizeFirstLetter(this._name)) );

			return builder.ToString();
		}

		public string ToXML()
		{
			StringBuilder builder = new StringBuilder();

			builder.Append( string.Format("<{0}>\n", this._name.ToLower()) );

			foreach( Property property in this._properties )
			{
				// Each property's XML is indented by one tab inside the lower-cased component
				// element.
				builder.Append("\t");
				builder.Append( property.ToXML() );
			}

			builder.Append( string.Format("</{0}>\n", this._name.ToLower()) );

			return builder.ToString();
		}

		public void Validate()
		{
			this.Validate(true);
		}

		protected void ValidateProperties()
		{
			foreach( Property property in this._properties )
			{
				property.Validate();
			}
		}

		public static Component Create(string name, PropertyCollection properties)
		{
			// Matching is exact and case-sensitive, so callers must pass the upper-case name;
			// VTIMEZONE is not handled here and ends in the exception.
			if( Component.VAlarm.Equals(name) )
			{
				return new VAlarm(properties);
			}
			else if ( Component.VEvent.Equals(name) )
			{
				return new VEvent(properties);
			}
			else if( Component.VFreeBusy.Equals(name) )
			{
				return new VFreeBusy(properties);
			}
			else if( Component.VJournal.Equals(name) )
			{
				return new VJournal(properties);
			}
			else if( Component.VToDo.Equals(name) )
			{
				return new VToDo(properties);
			}
			else if( DaylightSavings.Standard.Equals(name) )
			{
				return new Standard(properties);
			}
			else if( DaylightSavings.Daylight.Equals(name) )
			{
				return new Daylight(properties);
			}
			throw new ArgumentOutOfRangeException("Unkown component: " + name);
		}

		public static Component Create(string name, PropertyCollection properties, ComponentCollection components)
		{
			// With nested components only a time zone, event or to-do is accepted, and any other
			// name throws even if the two-argument overload could build it; a null collection
			// defers to that overload.
			if( components != null )
			{
				if( Component.VTimeZone.Equals(name) )
				{
					return new VTimeZone(properties, components);
				}
				else if( Component.VEvent.Equals(name) )
				{
					return new VEvent(properties, components);
				}
				else if( Component.VToDo.Equals(name) )
				{
					return new VToDo(properties, components);
				}
				else
				{	
					throw new ArgumentOutOfRangeException("Unkown component " + name);
				}
			}
			return Component.Create(name, properties);
		}
	}
}
