/*
 * Maps one Exchange calendar item, together with the contact that owns it, to a REST API
 * CalendarData record. The contact becomes an external ID through the delegate given at
 * construction. Each optional Exchange field is copied only when its Specified flag or null check
 * allows, so unset fields keep CalendarData's defaults. Any failure, including one thrown by the
 * delegate, is rethrown wrapped around the original exception.
 */
using System;
using Zaldatec.Catalog.Providers.Exchange2010WebServices;
using Zaldatec.Catalog.SyncService.CatalogConnectors.RestApi;

namespace Zaldatec.Catalog.SyncService.SyncWorkers.CatalogConnectors
{
    internal class CalendarItemTypeToRestApiCalendarItemConverter : ICalendarItemConverter<vCard, CalendarItemType, CalendarData>
    {
        /// <summary>
        /// Chosen by the caller; decides which value of the contact becomes ContactId on every
        /// converted item.
        /// </summary>
        private readonly Func<vCard, string> getExternalContactId;

        public CalendarItemTypeToRestApiCalendarItemConverter(Func<vCard, string> getExternalContactId)
        {
            this.getExternalContactId = getExternalContactId;
        }

        public CalendarData Convert(vCard contact, CalendarItemType calendarItem)
        {
            try
            {
                // CalendarId prefers the Exchange ItemId and falls back to the item's UID only
                // when ItemId is null.
                var calendarData = new CalendarData()
                {
                    ContactId = getExternalContactId(contact),
                    CalendarId = calendarItem.ItemId != null ? calendarItem.ItemId.Id.ToString() : calendarItem.UID
                };

                calendarData.Subject = calendarItem.Subject;
                // Without a body or body value, Description stays unset; otherwise the trimmed
                // body goes through the Statics helper.
                if (calendarItem.Body != null && calendarItem.Body.Value != null)
                {
                    calendarData.Description = Statics.HtmlToTextWithNewLineTrim(calendarItem.Body.Value.Trim());
                }

                if (calendarItem.StartSpecified)
                {
                    calendarData.BeginTime = calendarItem.Start;
                }

                if (calendarItem.EndSpecified)
                {
                    calendarData.EndTime = calendarItem.End;
                }

                // Unspecified sensitivity counts as not private; any specified value other than
                // Normal counts as private.
                calendarData.IsPrivate = calendarItem.SensitivitySpecified && calendarItem.Sensitivity != SensitivityChoicesType.Normal;
                // Available unless a free/busy status is specified and differs from Free, so Busy
                // gives false and an unspecified status gives true.
                calendarData.IsAvailable = !calendarItem.LegacyFreeBusyStatusSpecified
                    || calendarItem.LegacyFreeBusyStatus == LegacyFreeBusyType.Free;

                // Converts the importance enum to its underlying integer value.
                calendarData.Priority = System.Convert.ToInt32(calendarItem.Importance);
                calendarData.Location = calendarItem.Location;

                // Prefers the modification time and falls back to the creation time; with neither
                // specified, LastModified is left unset.
                if (calendarItem.LastModifiedTimeSpecified)
                {
                    calendarData.LastModified = calendarItem.LastModifiedTime;
                }
                else if (calendarItem.DateTimeCreatedSpecified)
                {
                    calendarData.LastModified = calendarItem.DateTimeCreated;
                }

                return calendarData;
            }
            catch (Exception e)
            {
                throw new Exception("Failed to convert CalendarItemType to CalendarData", e);
            }
        }
    }
}
