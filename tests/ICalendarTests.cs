using System;
using CultureInfo = System.Globalization.CultureInfo;
using JalriZo.iCalendar;
using JalriZo.iCalendar.Components;
using JalriZo.iCalendar.Properties;
using Xunit;

namespace Zaldatec.Catalog.Tests
{
    public class ICalendarTests
    {
        /// <summary>Builds a calendar the way the providers do (events filled after construction) and checks its text.</summary>
        [Fact]
        public void CalendarWithTwoEventsWritesICalendarText()
        {
            var calendar = new Calendar(new PropertyCollection(), new ComponentCollection());
            for (int day = 1; day <= 2; day++)
            {
                var properties = new PropertyCollection();
                var vEvent = new VEvent(properties);
                properties.Add(new DateTimeStart(new ParameterCollection(), new DateTime(2024, 3, day, 9, 0, 0)));
                properties.Add(new DateTimeEnd(new ParameterCollection(), new DateTime(2024, 3, day, 10, 30, 0)));
                properties.Add(new Summary(new ParameterCollection(), day == 1 ? "Standup" : new string('x', 70)));
                properties.Add(new UniqueIdentifier(new ParameterCollection(), "uid-" + day));
                if (day == 2)
                    properties.Add(new RecurrenceIdentifier(new ParameterCollection(), new DateTime(2024, 3, 2, 9, 0, 0)));
                vEvent.Attendees.Add(new Attendee(new ParameterCollection(), "mailto:anna@example.com"));
                calendar.Components.Add(vEvent);
            }
            calendar.Properties.Add(new NonstandardProperty("X-CARROT-CAL-OWNER", "owner-7"));

            Assert.Equal(
                "BEGIN:VCALENDAR\r\nX-CARROT-CAL-OWNER:owner-7\r\n" +
                "BEGIN:VEVENT\r\nDTSTART:20240301T090000\r\nDTEND:20240301T103000\r\nSUMMARY:Standup\r\nUID:uid-1\r\n" +
                "ATTENDEE:mailto:anna@example.com\r\nEND:VEVENT\r\n" +
                "BEGIN:VEVENT\r\nDTSTART:20240302T090000\r\nDTEND:20240302T103000\r\n" +
                "SUMMARY:" + new string('x', 67) + "\r\n xxx\r\nUID:uid-2\r\nRECURRENCE-ID:20240302T090000Z\r\n" +
                "ATTENDEE:mailto:anna@example.com\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n",
                calendar.ToString());
        }

        static string Occurrences(string rule, DateTime start)
        {
            var dates = new System.Collections.Generic.List<string>();
            foreach (DateTime date in Recurrence.GenerateRecurrenceDates(new Recurrence(rule), start, 31))
                dates.Add(date.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture));
            return string.Join(" ", dates);
        }

        /// <summary>A compact UNTIL is read and written again; a trailing semicolon adds no part.</summary>
        [Fact]
        public void RecurrenceRuleReadsCompactUntilAndTrailingSemicolon()
        {
            var recurrence = new Recurrence("FREQ=DAILY;UNTIL=20240304T000000Z;");
            Assert.Equal(new DateTime(2024, 3, 4), recurrence.DateUntil);
            Assert.Equal("FREQ=DAILY;UNTIL=20240304T000000Z", recurrence.ToString());
        }

        /// <summary>Daily rules start at DTSTART, go forward, stop before UNTIL, count occurrences and keep BYHOUR with BYMINUTE.</summary>
        [Fact]
        public void DailyRecurrenceRulesGenerateTheirDates()
        {
            var friday = new DateTime(2024, 3, 1, 9, 0, 0);
            Assert.Equal("2024-03-01 09:00 2024-03-02 09:00 2024-03-03 09:00", Occurrences("FREQ=DAILY;COUNT=3", friday));
            Assert.Equal("2024-03-01 09:00 2024-03-02 09:00 2024-03-03 09:00", Occurrences("FREQ=DAILY;UNTIL=20240304T000000Z", friday));
            Assert.Equal("2024-03-04 09:00 2024-03-06 09:00 2024-03-11 09:00", Occurrences("FREQ=DAILY;BYDAY=MO,WE;COUNT=3", friday));
            Assert.Equal("2024-03-01 07:30", Occurrences("FREQ=DAILY;COUNT=1;BYHOUR=7;BYMINUTE=30", friday));
        }

        /// <summary>Weekly rules give one date a week (or every other week), also across a new year.</summary>
        [Fact]
        public void WeeklyRecurrenceRulesGenerateOneDatePerWeek()
        {
            var friday = new DateTime(2024, 3, 1, 9, 0, 0);
            Assert.Equal("2024-03-01 09:00 2024-03-08 09:00 2024-03-15 09:00", Occurrences("FREQ=WEEKLY;COUNT=3", friday));
            Assert.Equal("2024-03-01 09:00 2024-03-15 09:00", Occurrences("FREQ=WEEKLY;INTERVAL=2;COUNT=2", friday));
            Assert.Equal("2024-12-16 09:00 2024-12-19 09:00 2024-12-30 09:00 2025-01-02 09:00",
                Occurrences("FREQ=WEEKLY;INTERVAL=2;BYDAY=MO,TH;COUNT=4", new DateTime(2024, 12, 16, 9, 0, 0)));
        }

        /// <summary>Monthly and yearly rules skip missing days, cross December, take month and day from DTSTART,
        /// match day codes under a German UI culture and do not hide a rule they cannot expand.</summary>
        [Fact]
        public void MonthlyAndYearlyRecurrenceRulesGenerateTheirDates()
        {
            Assert.Equal("2024-10-31 09:00 2024-12-31 09:00 2025-01-31 09:00",
                Occurrences("FREQ=MONTHLY;BYMONTHDAY=31;COUNT=3", new DateTime(2024, 10, 31, 9, 0, 0)));
            Assert.Equal("2024-02-29 09:00 2028-02-29 09:00",
                Occurrences("FREQ=YEARLY;BYMONTH=2;BYMONTHDAY=29;COUNT=2", new DateTime(2024, 2, 29, 9, 0, 0)));
            Assert.Equal("2024-03-10 09:00 2025-03-10 09:00", Occurrences("FREQ=YEARLY;COUNT=2", new DateTime(2024, 3, 10, 9, 0, 0)));
            Assert.Throws<FormatException>(() => Occurrences("FREQ=YEARLY;BYMONTH=1,7;BYMONTHDAY=1;COUNT=2", new DateTime(2024, 1, 1)));

            CultureInfo culture = CultureInfo.CurrentUICulture;
            CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal("2024-03-05 09:00 2024-04-02 09:00",
                    Occurrences("FREQ=MONTHLY;BYDAY=1TU;COUNT=2", new DateTime(2024, 3, 1, 9, 0, 0)));
            }
            finally
            {
                CultureInfo.CurrentUICulture = culture;
            }
        }
    }
}
