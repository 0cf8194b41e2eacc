/*
 * Defines the request and response shapes exchanged with the catalog API. Every response is a
 * ResponseData envelope whose Code and Message are checked before any payload is used, and the
 * generic subclass adds a typed Result. Request types are posted as JSON bodies. Appointment is
 * built from CalendarData and sent inside AppointmentRequestData.
 */
namespace Zaldatec.Catalog.SyncService.CatalogConnectors.RestApi 
{
	using System;
	using System.Runtime.Serialization;

	/// <summary>
	/// ValidateResponseData reads these two members: any nonzero Code becomes a
	/// RestApiConnectorException carrying Message.
	/// </summary>
	[DataContract]
	class ResponseData
	{
		#region Constructors

		public ResponseData()
		{
		}

		#endregion

		#region Properties

		[DataMember]
		public int Code { get; set; }

		[DataMember]
		public string Message { get; set; }

		#endregion
	}

	/// <summary>
	/// The payload type of Result varies by call. It is string for login and uploads, int for the
	/// timezone, and AccessTokenInformationResponseData or JobStatusResponseData for the lookups.
	/// </summary>
	[DataContract]
	class ResponseData<T> : ResponseData
	{
		#region Constructors

		public ResponseData()
		{
		}

		#endregion

		#region Properties

		[DataMember]
		public T Result { get; set; }

		#endregion
	}

	/// <summary>
	/// ClientName and ClientVersion are filled from the client's User-Agent split on '/'. The other
	/// three members come straight from Authenticate's arguments.
	/// </summary>
	[DataContract]
	class AuthRequestData
	{
		#region Constructors
		public AuthRequestData()
		{
		}
		#endregion
		#region Properties

		[DataMember]
		public string UserName
		{
			get;
			set;
		}

		[DataMember]
		public string Password
		{
			get;
			set;
		}

		[DataMember]
		public string CustomerKey
		{
			get;
			set;
		}

		[DataMember]
		public string ClientName
		{
			get;
			set;
		}

		[DataMember]
		public string ClientVersion
		{
			get;
			set;
		}

		#endregion
	}

	[DataContract]
	class AccessTokenInformationResponseData
	{
		#region Constructors

		public AccessTokenInformationResponseData()
		{
		}

		#endregion

		#region Properties

		[DataMember]
		public int CustomerId
		{
			get;
			set;
		}

		[DataMember]
		public int UserGroupId
		{
			get;
			set;
		}
		
		[DataMember]
		public int UserId
		{
			get;
			set;
		}

		[DataMember]
		public int LanguageId
		{
			get;
			set;
		}

		[DataMember]
		public string LanguageCode
		{
			get;
			set;
		}

		#endregion
	}

	[DataContract]
	class JobStatusResponseData
	{
		#region Constructors

		public JobStatusResponseData()
		{
		}

		#endregion

		#region Properties

		[DataMember]
		public CatalogJobStatus Status { get; set; }

		#endregion
	}

	/// <summary>
	/// Offset is the int passed to UpdateTimezone, sent together with CustomerKey. The customer key
	/// also appears in the request path.
	/// </summary>
	[DataContract]
	class TimezoneUpdateRequestData
	{
		#region Constructors

		public TimezoneUpdateRequestData()
		{
		}

		#endregion

		#region Properties

		[DataMember]
		public string CustomerKey { get; set; }

		[DataMember]
		public int Offset { get; set; }

		#endregion
	}

	/// <summary>
	/// The same body shape serves add, update and delete; the action is chosen only by the URL
	/// segment.
	/// </summary>
	[DataContract]
	class AppointmentRequestData
	{
		#region Constructors

		public AppointmentRequestData()
		{
		}

		#endregion

		#region Properties

		[DataMember]
		public string CustomerKey { get; set; }

		[DataMember]
		public Appointment[] Calendars { get; set; }

		#endregion
	}

	/// <summary>
	/// From, To and LastModified are copied from CalendarData, whose parsed values have Kind Utc.
	/// When built by ToAppointment, SourceEnum is empty and Absence is Unspecified.
	/// </summary>
	[DataContract]
	class Appointment
	{
		#region Constructors

		public Appointment()
		{
		}

		#endregion

		#region Properties

		[DataMember]
		public string ExternalContactId { get; set; }

		[DataMember]
		public string ExternalCalendarId { get; set; }

		[DataMember]
		public string Subject { get; set; }

		[DataMember]
		public string Description { get; set; }

		[DataMember]
		public DateTime From { get; set; }

		[DataMember]
		public DateTime To { get; set; }

		[DataMember]
		public bool IsPrivate { get; set; }

		[DataMember]
		public bool IsAvailable { get; set; }

		[DataMember]
		public int Priority { get; set; }

		[DataMember]
		public string SourceEnum { get; set; }

		[DataMember]
		public CatalogAppointmentAbsence Absence { get; set; }

		[DataMember]
		public string Location { get; set; }

		[DataMember]
		public DateTime LastModified { get; set; }

		#endregion
	}
}
