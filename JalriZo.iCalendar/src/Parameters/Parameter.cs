/*
 * Serves as the base for every iCalendar parameter: each subclass supplies Value, while this class
 * keeps the Name and renders both. The static strings are the recognised parameter names. Create
 * compares an incoming name against each of them in turn to build the matching subclass, and falls
 * back to a nonstandard parameter for anything else. ToString produces the folded NAME=value text
 * used in iCalendar output, and ToRDF produces an XML element. The two Validate helpers let
 * components enforce how often a name may occur in a parameter list.
 */
#region Usings
using System;
using System.Security;
#endregion

namespace JalriZo.iCalendar.Parameters
{
	/// <summary>
	/// Summary description for Parameter.
	/// </summary>
	public abstract class Parameter 
	{
	
		#region Private Static Fields

		private static string _altRep = "ALTREP";
		private static string _commonName = "CN";
		private static string _calendarUserType = "CUTYPE";
		private static string _delegatedFrom = "DELEGATED-FROM";
		private static string _delegatedTo = "DELEGATED-TO";
		private static string _directoryEntry = "DIR";
		private static string _encoding = "ENCODING";
		private static string _formatType = "FMTTYPE";
		private static string _freeBusyType = "FBTYPE";
		private static string _language = "LANGUAGE";
		private static string _member = "MEMBER";
		private static string _participationStatus = "PARTSTAT";
		private static string _recurrenceIdentifierRange = "RANGE";
		private static string _related = "RELATED";
		private static string _relationshipType = "RELTYPE";
		private static string _participationRole = "ROLE";
		private static string _RSVP = "RSVP";
		private static string _sentBy = "SENT-BY";
		private static string _TZID = "TZID";	
		private static string _valueDataType = "VALUE";

		#endregion

		#region Private Fields

		/// <summary>
		/// Set by each subclass constructor. It is the name that Create matched on, and it is
		/// written before the equals sign in ToString.
		/// </summary>
		private string _name;

		#endregion

		#region Constructors
		protected Parameter()
		{
		}
		#endregion

		#region Public Properties
		public string Name 
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}

		public static string AlternateText 
		{
			get
			{
				return _altRep;
			}
		}

		public static string CommonName
		{
			get
			{
				return _commonName;
			}
		}

		public static string CalendarUserType
		{
			get
			{
				return _calendarUserType;
			}
		}

		public static string DelegatedFrom
		{
			get
			{
				return _delegatedFrom;
			}
		}

		public static string DelegatedTo
		{
			get
			{
				return _delegatedTo;
			}
		}

		public static string DirectoryEntry
		{
			get
			{
				return _directoryEntry;
			}
		}

		public static string Encoding
		{
			get
			{
				return _encoding;
			}
		}

		public static string FormatType
		{
			get
			{
				return _formatType;
			}
		}

		public static string FreeBusyType
		{
			get
			{
				return _freeBusyType;
			}
		}

		public static string Language
		{
			get
			{
				return _language;
			}
		}

		public static string Member
		{
			get
			{
				return _member;
			}
		}

		public static string ParticipationStatus
		{
			get
			{
				return _participationStatus;
			}
		}

		public static string RecurrenceIdentifierRange
		{
			get
			{
				return _recurrenceIdentifierRange;
			}
		}

		public static string Related
		{
			get
			{
				return _related;
			}
		}

		public static string RelationshipType
		{
			get
			{
				return _relationshipType;
			}
		}

		public static string ParticipationRole
		{
			get 
			{
				return _participationRole;
			}
		}

		public static string RSVP
		{
			get 
			{
				return _RSVP;
			}
		}

		public static string SentBy
		{
			get 
			{
				return _sentBy;
			}
		}

		public static string TZID
		{
			get
			{
				return _TZID;
			}
		}

		public static string ValueDataType
		{
			get
			{
				return _valueDataType;
			}
		}

		#endregion

		#region Public Abstract Properties
		public abstract string Value
		{
			get;
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Joins the name and value with an equals sign and folds the result through
		/// StringUtils.FoldString. For name CN and value Mr. X, the unfolded text is CN=Mr. X.
		/// </summary>
		public override string ToString()
		{
			return StringUtils.FoldString(_name + "=" + Value);
		}

		/// <summary>
		/// Uses the lower-cased name as the element name and XML-escapes the value. For example, CN
		/// with value A&amp;B yields &lt;cn&gt;A&amp;amp;B&lt;/cn&gt; followed by a newline.
		/// </summary>
		public string ToRDF()
		{
			return String.Format("<{0}>{1}</{0}>\n",
				_name.ToLower(),
				SecurityElement.Escape(Value)
				);
		}

		/// <summary>
		/// String.Equals is ordinal and case-sensitive, so a lower-case name such as cn is not
		/// recognised and becomes a NonstandardParameter. Because Equals is called on the constant,
		/// a null name does not throw here. It reaches the NonstandardParameter constructor
		/// instead, whose Trim throws NullReferenceException. Errors in the value, such as a
		/// malformed URI, surface from the chosen subclass constructor.
		/// </summary>
		public static Parameter Create(string name, string parameterValue)
		{
			if(AlternateText.Equals(name))
			{
				return new AlternateTextRepresentation(parameterValue);
			}
			else if(CommonName.Equals(name))
			{
				return new CommonName(parameterValue);
			}
			else if(CalendarUserType.Equals(name))
			{
				return new CalendarUserType(parameterValue);
			}
			else if(DelegatedFrom.Equals(name))
			{
				return new DelegatedFrom(parameterValue);
			}
			else if(DelegatedTo.Equals(name))
			{
				return new DelegatedTo(parameterValue);
			}
			else if(DirectoryEntry.Equals(name))
			{
				return new DirectoryEntry(parameterValue);
			}
			else if(Encoding.Equals(name))
			{
				return new Encoding(parameterValue);
			}
			else if(FormatType.Equals(name))
			{
				return new FormatType(parameterValue);
			}
			else if(FreeBusyType.Equals(name))
			{
				return new FreeBusyType(parameterValue);
			}
			else if(Language.Equals(name))
			{
				return new Language(parameterValue);
			}
			else if(Member.Equals(name))
			{
				return new Member(parameterValue);
			}
			else if(ParticipationStatus.Equals(name))
			{
				return new ParticipationStatus(parameterValue);
			}
			else if(RecurrenceIdentifierRange.Equals(name))
			{
				return new RecurrenceIdentifierRange(parameterValue);
			}
			else if(Related.Equals(name))
			{
				return new Related(parameterValue);
			}
			else if(RelationshipType.Equals(name))
			{
				return new RelationshipType(parameterValue);
			}
			else if(ParticipationRole.Equals(name))
			{
				return new ParticipationRole(parameterValue);
			}
			else if(RSVP.Equals(name))
			{
				return new RSVP(parameterValue);
			}
			else if(SentBy.Equals(name))
			{
				return new SentBy(parameterValue);
			}
			else if(TZID.Equals(name))
			{
				return new TimeZoneIdentifier(parameterValue);
			}
			else if(ValueDataType.Equals(name))
			{
				return new ValueDataType(parameterValue);
			}
			else
			{
				// Any name not listed above, including extension names, is kept as given after
				// trimming, together with its value.
				return new NonstandardParameter(name, parameterValue);
			}
		}

		/// <summary>
		/// Counts the entries with exactly this name: zero or one passes, and two or more throw.
		/// For example, a list holding CN twice gives a count of 2 and raises ValidationException.
		/// </summary>
		public static void ValidateOneOrLess(string parameterName, ParameterCollection parameters)
		{
			
			int count = 0;
			foreach(Parameter p in parameters)
			{
				if(p.Name == parameterName)
				{
					count++;
				}
			}
			
			if(count > 1)
			{
				throw new ValidationException("Parameter ["+parameterName+"] can be specified once!");
			}
		
		}

		/// <summary>
		/// Requires exactly one occurrence. An empty list gives a count of 0 and throws, and so
		/// does a list that holds the name twice.
		/// </summary>
		public static void ValidateOne(string parameterName, ParameterCollection parameters)
		{
			int count = 0;
			foreach(Parameter p in parameters)
			{
				if(p.Name == parameterName)
				{
					count++;
				}
			}

			if(count != 1)
			{
				throw new ValidationException("Parameter ["+parameterName+"] must be specified once!");
			}
		}
		#endregion

	}
}
