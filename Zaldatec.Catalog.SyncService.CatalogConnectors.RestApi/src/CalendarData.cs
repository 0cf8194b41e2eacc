/*
 * Carries one calendar entry between a field dictionary and typed properties. A dictionary passed
 * to the constructor is parsed into the properties. GetValues returns that same dictionary, or
 * builds one from the properties with offset-stamped timestamps. ToAppointment copies the
 * properties into an Appointment for the API client.
 */
namespace Zaldatec.Catalog.SyncService.CatalogConnectors.RestApi 
{
	using System;
	using System.Collections.Generic;

		public class CalendarData
	{
		#region Fields

		private readonly Dictionary<string, object> values;

		#endregion

		#region Constructors

		public CalendarData()
			: this(null)
		{
		}

		/// <summary>
		/// Every key that SetValues reads must be present, or the indexer throws
		/// KeyNotFoundException. ContactId, CalendarId, From, To and LastModified must also be
		/// non-null, and the flags and Priority must parse. Subject, Description and Location may
		/// be null. The dictionary is kept as given, so later property changes do not reach
		/// GetValues.
		/// </summary>
		public CalendarData(Dictionary<string, object> values)
		{
			if (values != null)
			{
				this.SetValues(values);
			}

			this.values = values;
		}

		#endregion

		#region Properties

		public string ContactId
		{
			get;
			set;
		}

		public string CalendarId
		{
			get;
			set;
		}

		public string Subject
		{
			get;
			set;
		}

		public string Description
		{
			get;
			set;
		}

		public DateTime BeginTime
		{
			get;
			set;
		}

		public DateTime EndTime
		{
			get;
			set;
		}

		public bool IsPrivate
		{
			get;
			set;
		}

		public bool IsAvailable
		{
			get;
			set;
		}

		public int Priority
		{
			get;
			set;
		}

		public string Location
		{
			get;
			set;
		}

		public DateTime LastModified
		{
			get;
			set;
		}

		#endregion

		#region Methods

		/// <summary>
		/// SourceEnum is always set to an empty string and Absence to Unspecified. Every other
		/// field is copied straight from the matching property.
		/// </summary>
		internal Appointment ToAppointment()
		{
			return new Appointment {
				ExternalContactId = this.ContactId,
				ExternalCalendarId = this.CalendarId,
				Subject = this.Subject,
				Description = this.Description,
				From = this.BeginTime,
				To = this.EndTime,
				IsPrivate = this.IsPrivate,
				IsAvailable = this.IsAvailable,
				Priority = this.Priority,
				Location = this.Location,
				LastModified = this.LastModified,
				SourceEnum = "",
				Absence = CatalogAppointmentAbsence.Unspecified
			};
		}

		internal Dictionary<string, object> GetValues()
		{
			// A dictionary supplied to the constructor is returned unchanged, so its original
			// string forms take priority over the parsed properties.
			var dict = this.values;

			if (dict == null)
			{
				dict = new Dictionary<string, object>();

				dict.Add("ContactId", this.ContactId);
				dict.Add("CalendarId", this.CalendarId);
				dict.Add("Subject", this.Subject);
				dict.Add("Description", this.Description);
				dict.Add("From", this.FormatDateTime(this.BeginTime));
				dict.Add("To", this.FormatDateTime(this.EndTime));
				dict.Add("IsPrivate", this.IsPrivate);
				dict.Add("IsAvailable", this.IsAvailable);
				dict.Add("Priority", this.Priority);
				dict.Add("Location", this.Location);
				dict.Add("LastModified", this.FormatDateTime(this.LastModified));
			}

			return dict;
		}

		private void SetValues(Dictionary<string, object> values)
		{
			this.ContactId = values["ContactId"].ToString();
			this.CalendarId = values["CalendarId"].ToString();
			this.Subject = values["Subject"]?.ToString();
			this.Description = values["Description"]?.ToString();
			this.BeginTime = this.ParseDateTime(values["From"].ToString());
			this.EndTime = this.ParseDateTime(values["To"].ToString());
			this.IsPrivate = bool.Parse(values["IsPrivate"].ToString());
			this.IsAvailable = bool.Parse(values["IsAvailable"].ToString());
			this.Priority = int.Parse(values["Priority"].ToString());
			this.Location = values["Location"]?.ToString();
			this.LastModified = this.ParseDateTime(values["LastModified"].ToString());
		}

		/// <summary>
		/// UTC values get a literal +00:00 suffix. Local and Unspecified values get zzz, the local
		/// machine's offset. For example, a UTC time of 14:30:00 ends in T14:30:00+00:00.
		/// </summary>
		private string FormatDateTime(DateTime dt)
		{
			return (dt.Kind == DateTimeKind.Utc)
				? dt.ToString(@"yyyy-MM-ddTHH\:mm\:ss+00\:00")
				: dt.ToString(@"yyyy-MM-ddTHH\:mm\:sszzz");
		}

		/// <summary>
		/// DateTime.Parse uses the current culture. ToUniversalTime treats a result with no offset
		/// as local time, and an input carrying an offset is first made Local and then converted.
		/// Either way the stored value has Kind Utc, so FormatDateTime later writes +00:00 for it.
		/// </summary>
		private DateTime ParseDateTime(string dts)
		{
			return DateTime.Parse(dts).ToUniversalTime();
		}

		#endregion
	}
}
