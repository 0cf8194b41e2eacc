/*
 * Calendar event as deserialized by Newtonsoft.Json, with nested types for body, times, location,
 * attendees and organizer. Properties bind to JSON fields by name, except the two "@odata"
 * annotations, which are mapped explicitly. ToCalendarItemType turns an instance into the EWS
 * CalendarItemType used by the Exchange 2010 web service code. It parses string fields into EWS
 * enums without regard to case and sets the Specified flag beside each optional value-type field.
 */
using System;
using System.Collections.Generic;
using Zaldatec.Catalog.Providers.Exchange2010WebServices;
using Newtonsoft.Json;

namespace Zaldatec.Catalog.Providers.Model
{
    public class AzureAdCalendarEvent
    {
        /// <summary>
        /// A JSON name starting with "@" can't be a C# identifier, so these two properties need
        /// explicit names.
        /// </summary>
        [JsonProperty(PropertyName = "@odata.id")]
        public string ODataId { get; set; }

        [JsonProperty(PropertyName = "@odata.etag")]
        public string ODataEtag { get; set; }

        public string Id { get; set; }

        public DateTime? CreatedDateTime { get; set; }

        public DateTime? LastModifiedDateTime { get; set; }

        public string ChangeKey { get; set; }

        public object[] Categories { get; set; }

        public string OriginalStartTimeZone { get; set; }

        public string OriginalEndTimeZone { get; set; }

        public string iCalUId { get; set; }

        /// <summary>
        /// Kept as a string; ToCalendarItemType does not read it.
        /// </summary>
        public string ReminderMinutesBeforeStart { get; set; }

        public bool IsReminderOn { get; set; }

        public bool HasAttachments { get; set; }

        public string Subject { get; set; }

        public string BodyPreview { get; set; }

        public string Importance { get; set; }

        public string Sensitivity { get; set; }

        public bool IsAllDay { get; set; }

        public bool IsCancelled { get; set; }

        public bool IsOrganizer { get; set; }

        public bool ResponseRequested { get; set; }

        public string SeriesMasterId { get; set; }

        public string ShowAs { get; set; }

        public string Type { get; set; }

        public string WebLink { get; set; }

        public string OnlineMeetingUrl { get; set; }

        public ResponseStatus ResponseStatus { get; set; }

        public AzureAdCalendarEventBody Body { get; set; }

        public DateTimeWithTimeZone Start { get; set; }

        public DateTimeWithTimeZone End { get; set; }

        public AzureAdCalendarEventLocation Location { get; set; }

        /// <summary>
        /// Typed as object, so its JSON content stays untyped; ToCalendarItemType ignores it.
        /// </summary>
        public Object Recurence { get; set; }

        public IEnumerable<AzureAdCalendarEventAttendee> Attendees { get; set; }

        public AzureAdCalendarEventOrganizer Organizer { get; set; }

        /// <summary>
        /// When result is false, a default value is returned. This should normally not happen.
        /// </summary>
        private T GetEnumValue<T>(string s) where T : struct
        {
            // Returns default(T), the enum's zero value, when the string is null, empty or matches
            // no member. Because ignoreCase is true, a member name in any letter casing parses,
            // and a numeric string is accepted too.
            T result;
            Enum.TryParse(s, true, out result);
            return result;
        }

        /// <summary>
        /// Body, Start, End and Location must be non-null, because their members are read without
        /// checks. Properties the initializer doesn't name, such as Attendees, Organizer and
        /// IsAllDay, are not carried over.
        /// </summary>
        public CalendarItemType ToCalendarItemType()
        {
            // Id serves as both ItemId and UID, and Start and End keep only their DateTime,
            // dropping the TimeZone string. Importance has no Specified flag, so an empty or
            // unknown string yields the zero value. Every other flag is computed here, and its
            // value is set below.
            var cal = new CalendarItemType
            {
                ItemId = new ItemIdType
                {
                    Id = Id
                },
                UID = Id,
                Subject = Subject,
                Body = new BodyType
                {
                    Value = Body.Content,
                    BodyType1 = GetEnumValue<BodyTypeType>(Body.ContentType)
                },
                Start = Start.DateTime,
                End = End.DateTime,
                SensitivitySpecified = !string.IsNullOrEmpty(Sensitivity),
                LegacyFreeBusyStatusSpecified = !string.IsNullOrEmpty(ShowAs),
                Importance = GetEnumValue<ImportanceChoicesType>(Importance),
                Location = Location.DisplayName,
                LastModifiedTimeSpecified = LastModifiedDateTime.HasValue,
                DateTimeCreatedSpecified = CreatedDateTime.HasValue
            };

            // Need to check these specifieds, because you can't assign null to an enum value.
            if (cal.SensitivitySpecified)
            {
                // For example, Sensitivity "" gives SensitivitySpecified false, so this line is
                // skipped and cal.Sensitivity keeps its default. A non-empty string that matches
                // no member still sets the flag and stores the zero value.
                cal.Sensitivity = GetEnumValue<SensitivityChoicesType>(this.Sensitivity);
            }
            if (cal.LegacyFreeBusyStatusSpecified)
            {
                cal.LegacyFreeBusyStatus = GetEnumValue<LegacyFreeBusyType>(ShowAs);
            }
            if (cal.LastModifiedTimeSpecified)
            {
                // .Value is read only after the flag confirmed HasValue.
                cal.LastModifiedTime = LastModifiedDateTime.Value;
            }
            if (cal.DateTimeCreatedSpecified)
            {
                cal.DateTimeCreated = CreatedDateTime.Value;
            }

            return cal;
        }
    }

    public class AzureAdCalendarEventOrganizer
    {
        public AzureAdEmailAddress EmailAddress { get; set; }
    }

    public class AzureAdCalendarEventAttendee
    {
        public string Type { get; set; }

        public AzureAdCalendarEventAttendeeStatus Status { get; set; }

        public AzureAdEmailAddress EmailAddress { get; set; }
    }

    public class AzureAdCalendarEventAttendeeStatus
    {
        public string Response { get; set; }

        public DateTime Time { get; set; }
    }

    public class AzureAdCalendarEventLocation
    {
        public string DisplayName { get; set; }

        public AzureAdAddress Address { get; set; }

        public AzureAdCoordinates Coordinates { get; set; }
    }

    public class AzureAdCoordinates
    {
        public float Latitude { get; set; }

        public float Longitude { get; set; }
    }

    public class DateTimeWithTimeZone
    {
        public DateTime DateTime { get; set; }

        public string TimeZone { get; set; }
    }

    public class AzureAdCalendarEventBody
    {
        public string ContentType { get; set; }

        public string Content { get; set; }
    }

    public class ResponseStatus
    {
        public string Response { get; set; }

        public DateTime Time { get; set; }
    }
}
