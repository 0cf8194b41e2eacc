namespace JalriZo.iCalendar.Components
{
	using JalriZo.iCalendar.Properties;
 
	/// <summary>
	/// a component class intended to handle alarms.
	/// </summary>
	public sealed class VAlarm : Component
	{
		// http://www.ietf.org/rfc/rfc2445.txt
		//
		// 5.6.6. VALARM Component
		// 
		// 		Component Name: VALARM
		// 
		// 		Purpose: The star of this entire exercise. Provide a grouping
		// 		of component properties that define an alarm.
		// 
		// 		Formal Definition: A "VALARM" calendar component is
		// 		defined by the following notation: 
		// 
		// alarmc     = "BEGIN" ":" "VALARM" CRLF
		// 
		// 			 ( 
		// 				( 
		// 				  ; 'action' and 'trigger' are both REQUIRED,
		//       			  ; but MUST NOT occur more than once.
		// 				    action / trigger /
		// 
		//      			  ; 'duration' and 'repeat' are both optional,
		//      			  ; but MUST NOT occur more than once each;
		//      			  ; but if one occurs, so MUST the other.
		//      			    duration / repeat /

		//				    description /
		//			)
		//			/
		//			( 
		//				; 'action', 'trigger', and 'summary' are all
		//				; REQUIRED, but MUST NOT occur more than once.
		//		   		action / trigger / summary /

		//				; Either a 'description' or 'duration' and
		//				; 'repeat' are OPTIONAL, but if one occurs,
		//				; so MUST the other.
		//				[description /] [duration / repeat] /

		//		    		; one or more 'attendee' are REQUIRED,
		//				; but MUST NOT occur more than once.
		//				1*attendee /
		//
		//				; 'description' is REQUIRED, but MUST NOT
		//				; occur more than once.
		//				description /
		//
		//				; 'action' and 'trigger' are both REQUIRED,
		//				; but MUST NOT occur more than once.
		//		   		action / trigger /
		//
		//		    		; 'description' is REQUIRED, but MUST NOT
		//				; occur more than once.
		//				description /
		//
		//				; 'duration' and 'repeat' are both optional,
		//				; but MUST NOT occur more than once each;
		//				; but if one occurs, so MUST the other.
		//				[duration / repeat] /
		//
		//		    		; the following are optional,
		//				; but MUST NOT occur more than once
		//				[attach]
		//
		//		    		; an alarm specified in an iCalendar
		//				; object MUST be one of audio, display, email or procedure
		//		)
		//
		//		; The following is OPTIONAL,
		//		; but MUST NOT occur more than once
		//		*x-prop
		// 
		//	iana-prop                               ; optional
		// )

		private Properties.Action					_action;
		/// <summary>
		/// Alarm members stay null until ToBindable fills them from Properties.
		/// </summary>
		private Properties.Trigger					_trigger;
		private Properties.Duration					_duration;
		private Properties.Repeat					_repeat;
		private Properties.NonstandardPropertyCollection	_nonstandardProperties;
		private Properties.Description					_description;
		private Properties.Summary						_summary;
		private Properties.Attendee						_attendee;
		private Properties.AttachmentCollection			_attachments;
		private Properties.AttendeeCollection			_attendees;

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="properties">properties of this component</param>
		public VAlarm(Properties.PropertyCollection properties) : base(Component.VAlarm, properties)
		{
			// All members start null and are only populated by ToBindable. Attachments, Attendees
			// and NonstandardProperties are created lazily on first read instead.
			this._action					= null;
			this._trigger					= null;
			this._duration					= null;
			this._repeat					= null;
			this._nonstandardProperties		= null;
			this._description				= null;
			this._summary					= null;
			this._attendee					= null;
			this._attachments				= null;
			this._attendees					= null;
		}

		/// <summary>
		/// Action property for this alarm
		/// </summary>
		public Action Action
		{
			get
			{
				return this._action;
			}
			set
			{
				this._action				= value;
			}
		}

		/// <summary>
		/// Trigger property for this alarm
		/// </summary>
		public Trigger Trigger
		{
			get
			{
				return this._trigger;
			}
			set
			{
				this._trigger				= value;
			}
		}

		/// <summary>
		/// Duration property for this alarm
		/// </summary>
		public Duration Duration
		{
			get
			{
				return this._duration;
			}
			set
			{
				this._duration				= value;
			}
		}

		/// <summary>
		/// Repeat property for this alarm
		/// </summary>
		public Repeat Repeat
		{
			get
			{
				return this._repeat;
			}
			set
			{
				this._repeat				= value;
			}
		}

		/// <summary>
		/// NonstandardProperty for this alarm
		/// </summary>
		public NonstandardPropertyCollection NonstandardProperties
		{
			get
			{
				if( this._nonstandardProperties == null )
				{
					this._nonstandardProperties	= new NonstandardPropertyCollection();
				}
				return this._nonstandardProperties;
			}
		}

		/// <summary>
		/// Description property for this alarm
		/// </summary>
		public Properties.Description Description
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
		/// Summary property for this alarm
		/// </summary>
		public Properties.Summary Summary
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
		/// Attendee property for this alarm
		/// </summary>
		public Properties.Attendee Attendee
		{
			get
			{
				return this._attendee;
			}
			set
			{
				this._attendee				= value;
			}
		}

		/// <summary>
		/// Attachment property for this alarm
		/// </summary>
		public Properties.AttachmentCollection Attachments
		{
			get
			{
				if( this._attachments == null )
				{
					this._attachments		= new Properties.AttachmentCollection();
				}
				return this._attachments;
			}
		}

		/// <summary>
		/// Attendee property for this alarm
		/// </summary>
		public Properties.AttendeeCollection Attendees
		{
			get
			{
				if( this._attendees == null )
				{
					this._attendees			= new Properties.AttendeeCollection();
				}
				return this._attendees;
			}
		}

		/// <summary>
		/// toBindable, put all the properties into separate objects for easy binding in GUI layer
		/// </summary>
		public override void ToBindable()
		{
			// loop on all properties of this alarm
			for( int ii = 0; ii < this.Properties.Count; ii++ )
			{
				// assign property to a temporary value
				Properties.Property property	= this.Properties[ii];
				string name						= property.Name;

				// assign based on the name of the property
				if( name == Property.Action )
				{
					// Single-valued members keep the last occurrence when a property name repeats.
					// Names matching no branch are left only in Properties.
					this.Action	= (Action)	property;
				}
				else if( name == Property.Trigger )
				{
					this.Trigger	= (Trigger) property;
				}
				else if( name == Property.Duration )
				{
					this.Duration	= (Duration) property;
				}
				else if( name == Property.Repeat )
				{
					this.Repeat		= (Repeat) property;
				}
				else if( name == Property.Description )
				{
					this.Description = (Description) property;
				}
				else if( name == Property.Summary )
				{
					this.Summary	= (Summary) property;
				}
				else if( name == Property.Attendee )
				{
					// Each ATTENDEE overwrites Attendee, so it ends up holding the last one, while
					// Attendees keeps all of them in order.
					this.Attendee	= (Attendee) property;
					this.Attendees.Add( (Attendee) property );
				}
				else if( name == Property.Attachment )
				{
					this.Attachments.Add( (Attachment) property);
				}
				// anything with X- in its name is a nonstandard property
				else if( name.IndexOf("X-") >= 0 )
				{
					// Matches "X-" anywhere in the name. This branch is tested last, so the
					// standard names above take precedence.
					this.NonstandardProperties.Add((NonstandardProperty)property);
				}
			}
		}

		/// <summary>
		/// do validation 
		/// </summary>
		public override void Validate(bool validateAll)
		{
			// get the Action property from this collection
			Properties.Property action	= this.Properties.FindPropertyByName(Property.Action);

			// if there is no action property, then throw a validation exception because there must be one
			if( action == null )
			{
				// Only absence is checked here; the action found is then used to choose the
				// type-specific checks below.
				throw new ValidationException("Property [" + Property.Action + "] must be specified once");
			}

			// there must be a Trigger property
			if( this.Properties.FindPropertyByName(Property.Trigger) == null )
			{
				// As with ACTION, only absence of TRIGGER raises an error here.
				throw new ValidationException("Property: " + Property.Trigger + " must be specified once!");
			}

			// there must be at most one Duration Property
			Property.ValidateOneOrLess(Property.Duration, this.Properties);
			
			// there must be at most one Repeat Property
			Property.ValidateOneOrLess(Property.Repeat, this.Properties);

			// there must also be a Duration and a Repeat property together, or none at all
			if( (this.Properties.FindPropertyByName(Property.Duration) == null && this.Properties.FindPropertyByName(Property.Repeat) != null) ||
				(this.Properties.FindPropertyByName(Property.Repeat) == null && this.Properties.FindPropertyByName(Property.Duration) != null ) )
			{
				// This is reached when exactly one of the pair is present, e.g. DURATION without
				// REPEAT. Both or neither pass. Two DURATIONs or two REPEATs have already failed
				// the checks above.
				throw new ValidationException("Properties: " + Property.Duration + "," + Property.Repeat + " must both be specified or not at all!" );
			}

			// call the specific validate routine based on the Action passed in
			if( action.Value == JalriZo.iCalendar.Properties.Action.Audio )
			{
				// An ACTION value equal to none of the four constants gets no type-specific check
				// and raises no error.
				ValidateAudio();
			}
			else if( action.Value == JalriZo.iCalendar.Properties.Action.Display )
			{
				ValidateDisplay();
			}
			else if( action.Value == JalriZo.iCalendar.Properties.Action.Email )
			{
				ValidateEmail();
			}
			else if( action.Value == JalriZo.iCalendar.Properties.Action.Procedure )
			{
				ValidateProcedure();
			}

			// if the bool flag is set, then validate every property as well
			if( validateAll )
			{
				// Per-property validation runs only after all structural checks have passed.
				ValidateProperties();
			}

		}

		/// <summary>
		/// do validation specific to this type of alarm
		/// </summary>
		private void ValidateAudio()
		{
			// if attachments is specified, then it must be once or less
			Property.ValidateOneOrLess(Property.Attachment, this.Properties);
		}

		/// <summary>
		/// A DISPLAY alarm needs exactly one DESCRIPTION; SUMMARY and ATTENDEE are not checked.
		/// </summary>
		private void ValidateDisplay()
		{
			// this type of alarm must have a description
			Property.ValidateOnlyOne(Property.Description, this.Properties);
		}

		/// <summary>
		/// EMAIL needs exactly one DESCRIPTION and one SUMMARY, while the number of ATTENDEEs has
		/// no upper limit.
		/// </summary>
		private void ValidateEmail()
		{
			// this type must have a description, summary, and at least one attendee
			Property.ValidateOnlyOne(Property.Description, this.Properties);
			Property.ValidateOnlyOne(Property.Summary, this.Properties);
			Property.ValidateAtLeastOne(Property.Attendee, this.Properties);
		}

		/// <summary>
		/// PROCEDURE needs exactly one ATTACH; DESCRIPTION is optional but may appear at most once.
		/// </summary>
		private void ValidateProcedure()
		{
			// this type must have 1 attachment and if a description is specified 
			// only one can be specified.
			Property.ValidateOnlyOne(Property.Attachment, this.Properties);
			Property.ValidateOneOrLess(Property.Description, this.Properties);
		}
	}
}
