namespace JalriZo.iCalendar
{
	using System.Text;
	using JalriZo.iCalendar.Components;
	using JalriZo.iCalendar.Properties;

	/// <summary>
	/// an iCalendar object (VCALENDAR): the calendar properties and the components it holds
	/// </summary>
	public class Calendar
	{
		private static string	_vcalendar		= "VCALENDAR";

		private PropertyCollection	_properties;
		private ComponentCollection	_components;

		/// <summary>
		/// constructor, creates a new calendar
		/// </summary>
		/// <param name="properties">calendar properties (VERSION, PRODID, X- properties ...)</param>
		/// <param name="components">events, todos, journals, time zones ...</param>
		public Calendar(PropertyCollection properties, ComponentCollection components)
		{
			this._properties				= properties;
			this._components				= components;
		}

		public PropertyCollection Properties
		{
			get
			{
				return this._properties;
			}
		}

		public ComponentCollection Components
		{
			get
			{
				return this._components;
			}
		}

		/// <summary>
		/// converts this calendar to the .ics (iCalendar) text format
		/// </summary>
		public override string ToString()
		{
			// {1} is used twice so the BEGIN and END lines carry the same VCALENDAR name;
			// properties and components go between them in collection order.
			return string.Format("{0}:{1}\r\n{2}{3}{4}:{1}\r\n", Component.Begin, _vcalendar, this._properties.ToString(), this._components.ToString(), Component.End);
		}

		/// <summary>
		/// converts this calendar to xCal: VERSION, PRODID, CALSCALE and METHOD write themselves
		/// as attributes of vcalendar, the other properties and the components as elements
		/// </summary>
		public string ToXML()
		{
			StringBuilder attributes	= new StringBuilder();
			StringBuilder elements		= new StringBuilder();

			foreach( Property property in this._properties )
			{
				string xml = property.ToXML();
				// Output starting with "<" is a child element. Anything else is attribute text
				// pasted straight after the tag name, so it must bring its own leading space.
				if( xml.StartsWith("<") )
				{
					elements.Append("\t");
					elements.Append( xml );
				}
				else
				{
					attributes.Append( xml );
				}
			}

			foreach( Component component in this._components )
			{
				elements.Append( component.ToXML() );
			}

			// The root element is the lowercased "vcalendar". Element lines arrive already
			// tab-indented from the loops above.
			return string.Format("<iCalendar>\n<{0}{1}>\n{2}</{0}>\n</iCalendar>\n", _vcalendar.ToLower(), attributes.ToString(), elements.ToString());
		}

		/// <summary>
		/// converts this calendar to RDF (W3C RDF calendar vocabulary)
		/// </summary>
		public string ToRDF()
		{
			StringBuilder builder = new StringBuilder();

			// The x: prefix is bound here for X- properties written by the property and component
			// RDF output.
			builder.Append("<rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\" xmlns=\"http://www.w3.org/2002/12/cal/ical#\" xmlns:x=\"urn:x-properties\">\n");
			builder.Append( string.Format("<{0}>\n", StringUtils.CapitalizeFirstLetter(_vcalendar)) );
			builder.Append( this._properties.ToRDF() );
			builder.Append( this._components.ToRDF() );
			builder.Append( string.Format("</{0}>\n</rdf:RDF>\n", StringUtils.CapitalizeFirstLetter(_vcalendar)) );

			return builder.ToString();
		}
	}
}
