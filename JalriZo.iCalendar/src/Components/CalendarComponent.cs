namespace JalriZo.iCalendar.Components
{
	using System;
	using JalriZo.iCalendar.Properties;

	/// <summary>
	/// base class of the calendar components such as events, todos and journals
	/// </summary>
	public abstract class CalendarComponent : Component
	{
		// Events and ToDos
		private Classification			_classification;
		private Created					_created;
		private Description				_description;
		private DateTimeStamp			_dtstamp;
		private DateTimeStart			_dtstart;
		private ExceptionDate			_exdate;
		private LastModified			_lastmod;
		private RecurrenceIdentifier	_recurid;

		// Events, Todos, and Journals
		private Organizer				_organizer;
		private Sequence				_seq;
		private Status					_status;
		private Summary					_summary;
		private UniqueIdentifier		_uid;
		private URL						_url;

		// collections
		private AttachmentCollection	_attachments;
		private AttendeeCollection		_attendees;
		private	CategoryCollection		_categories;
		private CommentCollection		_comments;
		private ContactCollection		_contacts;
		private ExceptionRuleCollection	_exceptionRules;
		private RelatedToCollection		_relatedToList;
		private DateTimeCollection		_recurrenceDateTimes;
		private RecurrenceRuleCollection	_recurrenceRules;
		private RequestStatusCollection	_requestStatuses;
		private NonstandardPropertyCollection	_nonstandardProperties;

		/// <summary>
		/// constructor, creates a new component
		/// </summary>
		/// <param name="name">name of the component</param>
		/// <param name="properties">properties of this component</param>
		public CalendarComponent(string name, PropertyCollection properties) : base(name, properties)
		{
			// Every typed member starts null and is filled only by ToBindable. The collections are
			// created lazily by their getters instead.
			this._classification			= null;
			this._created					= null;
			this._description				= null;
			this._dtstamp					= null;
			this._dtstart					= null;
			this._exdate					= null;
			this._lastmod					= null;
			this._recurid					= null;
			this._organizer					= null;
			this._seq						= null;
			this._status					= null;
			this._summary					= null;
			this._uid						= null;
			this._url						= null;
			this._attachments				= null;
			this._attendees					= null;
			this._categories				= null;
			this._comments					= null;
			this._contacts					= null;
			this._exceptionRules			= null;
			this._relatedToList				= null;
			this._recurrenceDateTimes		= null;
			this._recurrenceRules			= null;
			this._requestStatuses			= null;
			this._nonstandardProperties		= null;
		}

		/// <summary>
		/// classification property of the event/todo/journal, etc.
		/// </summary>
		public virtual Classification Classification
		{
			get
			{
				return this._classification;
			}
			set
			{
				this._classification		= value;
			}
		}

		/// <summary>
		/// created property
		/// </summary>
		public virtual Created Created
		{
			get
			{
				return this._created;
			}
			set
			{
				this._created				= value;
			}
		}

		/// <summary>
		/// description property
		/// </summary>
		public virtual Description Description
		{
			get
			{
				return this._description;
			}
			set
			{
				this._description			= value;
			}
		}

		/// <summary>
		/// DateTimeStamp property
		/// </summary>
		public virtual DateTimeStamp DateTimeStamp
		{
			get
			{
				return this._dtstamp;
			}
			set
			{
				this._dtstamp				= value;
			}
		}

		/// <summary>
		/// DateTimeStart property
		/// </summary>
		public virtual DateTimeStart DateTimeStart
		{
			get
			{
				return this._dtstart;
			}
			set
			{
				this._dtstart				= value;
			}
		}

		/// <summary>
		/// ExceptionDate property
		/// </summary>
		public virtual ExceptionDate ExceptionDate
		{
			get
			{
				return this._exdate;
			}
			set
			{
				this._exdate				= value;
			}
		}

		/// <summary>
		/// LastModified property
		/// </summary>
		public virtual LastModified LastModified
		{
			get
			{
				return _lastmod;
			}
			set
			{
				this._lastmod				= value;
			}
		}

		/// <summary>
		/// RecurrenceIdentifier property
		/// </summary>
		public virtual RecurrenceIdentifier RecurrenceIdentifier
		{
			get
			{
				return this._recurid;
			}
			set
			{
				this._recurid				= value;
			}
		}

		/// <summary>
		/// Organizer property
		/// </summary>
		public virtual Organizer Organizer
		{
			get
			{
				return this._organizer;
			}
			set
			{
				this._organizer				= value;
			}
		}

		/// <summary>
		/// Sequence property
		/// </summary>
		public virtual Sequence Sequence
		{
			get
			{
				return this._seq;
			}
			set
			{
				this._seq					= value;
			}
		}

		/// <summary>
		/// Status property
		/// </summary>
		public virtual Status Status
		{
			get
			{	
				return this._status;
			}
			set
			{
				this._status				= value;
			}
		}

		/// <summary>
		/// Summary property
		/// </summary>
		public virtual Summary Summary
		{
			get
			{
				return this._summary;
			}
			set
			{
				this._summary				= value;
			}
		}

		/// <summary>
		/// UniqueIdentifier property
		/// </summary>
		public virtual UniqueIdentifier UniqueIdentifier
		{
			get
			{
				return this._uid;
			}
			set
			{
				this._uid					= value;
			}
		}

		/// <summary>
		/// URL property
		/// </summary>
		public virtual URL URL
		{
			get
			{
				return this._url;
			}
			set
			{
				this._url					= value;
			}
		}

		/// <summary>
		/// collection of Attachment properties
		/// </summary>
		public virtual AttachmentCollection Attachments
		{
			get
			{
				// Reading any collection property allocates it, so the getter never returns null,
				// even for a component with no such property.
				if( this._attachments == null )
				{
					this._attachments		= new AttachmentCollection();
				}
				return this._attachments;
			}
		}

		/// <summary>
		/// collection of Attendee properties
		/// </summary>
		public virtual AttendeeCollection Attendees
		{
			get
			{
				if( this._attendees == null )
				{
					this._attendees			= new AttendeeCollection();
				}
				return this._attendees;
			}
		}

		/// <summary>
		/// collection of Category properties
		/// </summary>
		public virtual CategoryCollection Categories
		{
			get
			{
				if( this._categories == null )
				{
					// An empty string splits into no entries, so this starts as an empty
					// collection.
					this._categories = new CategoryCollection(String.Empty);
				}
				return this._categories;
			}
		}

		/// <summary>
		/// collection of Comment properties
		/// </summary>
		public virtual CommentCollection	Comments
		{
			get
			{
				if( this._comments == null )
				{
					this._comments			= new CommentCollection();
				}
				return this._comments;
			}
		}

		/// <summary>
		/// collection of Contact properties
		/// </summary>
		public virtual ContactCollection	Contacts
		{
			get
			{
				if( this._contacts == null )
				{
					this._contacts			= new ContactCollection();
				}
				return this._contacts;
			}
		}

		/// <summary>
		/// collection of ExceptionRule properties 
		/// </summary>
		public virtual ExceptionRuleCollection ExceptionRules
		{
			get
			{
				if( this._exceptionRules == null )
				{
					this._exceptionRules	= new ExceptionRuleCollection();
				}
				return this._exceptionRules;
			}
		}

		/// <summary>
		/// collection of RelatedTo properties
		/// </summary>
		public virtual RelatedToCollection RelatedToList
		{
			get
			{
				if( this._relatedToList == null )
				{
					this._relatedToList		= new RelatedToCollection();
				}
				return this._relatedToList;
			}
		}

		/// <summary>
		/// collection of RecurrenceDateTimes properties
		/// </summary>
		public virtual DateTimeCollection RecurrenceDateTimes
		{
			get
			{
				if( this._recurrenceDateTimes == null )
				{
					this._recurrenceDateTimes	= new DateTimeCollection();
				}
				return this._recurrenceDateTimes;
			}
		}

		/// <summary>
		/// collection of RecurrenceRule properties
		/// </summary>
		public virtual RecurrenceRuleCollection RecurrenceRules
		{
			get
			{
				if( this._recurrenceRules == null )
				{
					this._recurrenceRules		= new RecurrenceRuleCollection();
				}
				return this._recurrenceRules;
			}
		}

		/// <summary>
		/// collection of RequestStatus properties
		/// </summary>
		public virtual RequestStatusCollection RequestStatuses
		{
			get
			{
				if( this._requestStatuses == null )
				{
					this._requestStatuses	= new RequestStatusCollection();
				}
				return _requestStatuses;
			}
		}

		/// <summary>
		/// collection of NonstandardProperty properties
		/// </summary>
		public virtual NonstandardPropertyCollection NonstandardProperties
		{
			get
			{
				if( this._nonstandardProperties == null )
				{
					this._nonstandardProperties		= new NonstandardPropertyCollection();
				}
				return this._nonstandardProperties;
			}
		}

		/// <summary>
		/// converts all properties to a bindable format for easy data binding in the Gui layer
		/// </summary>
		public override void ToBindable()
		{
			// loop on all properties
			for( int ii = 0; ii < this.Properties.Count; ii++ )
			{
				// assign property to generic property
				Property property			= this.Properties[ii];
				// Names are matched with exact, ordinal ==. Each branch casts to the concrete
				// class, so a property whose name matches but whose object is another type throws
				// InvalidCastException.
				string name					= property.Name;

				// convert based on the name of the property
				// simple conversions, direct assignments
				if( name == Property.SequenceNumber )
				{
					// For single-valued members, a property that appears more than once leaves the
					// last occurrence assigned.
					this.Sequence				= (Sequence) property;
				}
				else if( name == Property.Summary )
				{
					this.Summary				= (Summary) property;
				}
				else if( name == Property.Description )
				{
					this.Description			= (Description) property;
				}
				else if( name == Property.DateTimeStart )
				{
					this.DateTimeStart			= (DateTimeStart) property;
				}
				else if( name == Property.DateTimeStamp )
				{
					this.DateTimeStamp			= (DateTimeStamp) property;
				}
				else if( name == Property.Classification )
				{
					this.Classification			= (Classification) property;
				}
				else if( name == Property.Created )
				{
					this.Created				= (Created) property;
				}
				else if( name == Property.LastModified )
				{
					this.LastModified			= (LastModified) property;
				}
				else if( name == Property.ExceptionDate )
				{
					this.ExceptionDate			= (ExceptionDate) property;
				}
				else if( name == Property.RecurrenceID )
				{
					this.RecurrenceIdentifier	= (RecurrenceIdentifier) property;
				}
				else if( name == Property.Organizer )
				{
					this.Organizer				= (Organizer) property;
				}
				else if( name == Property.Status )
				{
					this.Status					= (Status) property;
				}
				else if( name == Property.UniqueIdentifier )
				{
					this.UniqueIdentifier		= (UniqueIdentifier) property;
				}
				else if( name == Property.URL )
				{
					this.URL					= (URL) property;
				}
				// more complex conversions, new type etc.

				// add attachments to collection of attachments
				else if( name == Property.Attachment )
				{
					this.Attachments.Add( (Attachment) property );
				}
				// add attendee to collection of attendees
				else if( name == Property.Attendee )
				{
					this.Attendees.Add( (Attendee) property );
				}
				// add category to collection of categories
				else if( name == Property.Categories )
				{
					// CATEGORIES is flattened into plain strings. Several CATEGORIES properties
					// accumulate into one list, and duplicates are kept.
					foreach( string category in ((Categories) property).CategoriesList )
					{
						this.Categories.Add( category );
					}
				}
				// add comment to collection of comments
				else if( name == Property.Comment )
				{
					this.Comments.Add( (Comment) property );
				}
				// add contact to collection of contacts
				else if( name == Property.Contact )
				{
					this.Contacts.Add( (Contact) property );
				}
				// add exception rule to collection of exception rules
				else if( name == Property.ExceptionRule )
				{
					this.ExceptionRules.Add( (ExceptionRule) property );
				}
				// add related to to collection of related to properties
				else if( name == Property.RelatedTo )
				{
					this.RelatedToList.Add( (RelatedTo) property );
				}
				// add recurrance date time to collection of date times
				else if( name == Property.RecurrenceDate )
				{
					// Only the parsed DateTime is stored for RDATE; the property object and its
					// parameters stay in Properties alone.
					this.RecurrenceDateTimes.Add( DateTimeFormat.Parse(property.Value) );
				}
				// add a recurrence rule to collection of recurrence rules
				else if( name == Property.RecurrenceRule )
				{
					this.RecurrenceRules.Add( (RecurrenceRule) property );
				}
				// add request status to collection of request status'
				else if( name == Property.RequestStatus )
				{
					this.RequestStatuses.Add( (RequestStatus) property );
				}
				// anything that contains X- in it is a nonstandardProperty
				else if( -1 != name.IndexOf("X-") )
				{
					// Any name containing "X-" anywhere counts, not just as a prefix. This branch
					// is tested last, so standard names are matched first. Names matching no
					// branch are left only in Properties.
					this.NonstandardProperties.Add( (NonstandardProperty) property);
				}
			}

			// if there are recurrence rules
			if( this._recurrenceRules != null )
			{
				// loop on all rules
				foreach(RecurrenceRule rule in this._recurrenceRules)
				{
					// generate all recurrence dates and add them to the ones already there
					foreach( DateTime date in Recurrence.GenerateRecurrenceDates(rule.Recurrence, this._dtstart.DateTime, this.TotalDatesToGenerate) )
					{
						// This runs after the property loop, so DTSTART is set wherever it
						// appeared. A recurrence rule without DTSTART throws
						// NullReferenceException here. Generated dates are appended after the
						// RDATE values without removing duplicates, and each rule asks for
						// TotalDatesToGenerate dates. Nothing is cleared first, so calling
						// ToBindable twice adds every collection entry again.
						this.RecurrenceDateTimes.Add( date );
					}
				}
			}	
		}

	}
}
