/*
 * Checks the JalriZo.iCalendar object model end to end. Calendars, components and properties built
 * in code are compared with their iCalendar, RDF and xCal text, and text values are parsed back
 * into typed values. Recurrence rules go through the Occurrences helper, which expands a rule from
 * a start time and joins the dates into one culture-independent string, so each case is a single
 * string comparison. Tests that switch the thread's culture or UI culture put the old one back in
 * a finally block, because the culture stays on the thread for later tests.
 */
using System;
using CultureInfo = System.Globalization.CultureInfo;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using JalriZo.iCalendar;
using JalriZo.iCalendar.Components;
using JalriZo.iCalendar.Parameters;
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
            // Both collections start empty. Events are added to Components and the owner property
            // to Properties afterwards, and the written text still includes them.
            var calendar = new Calendar(new PropertyCollection(), new ComponentCollection());
            for (int day = 1; day <= 2; day++)
            {
                // Each event gets its own PropertyCollection, and the VEvent is built on it before
                // any property is added. The expected text lists those later additions, so this
                // test depends on the event seeing properties added after its construction.
                var properties = new PropertyCollection();
                var vEvent = new VEvent(properties);
                properties.Add(new DateTimeStart(new ParameterCollection(), new DateTime(2024, 3, day, 9, 0, 0)));
                properties.Add(new DateTimeEnd(new ParameterCollection(), new DateTime(2024, 3, day, 10, 30, 0)));
                // The second summary is 70 characters, so "SUMMARY:" plus it makes 78, more than
                // the 75 allowed per content line. The expected text therefore breaks after 67 x's
                // (8 + 67 = 75) and continues with CRLF, a space and the last three.
                properties.Add(new Summary(new ParameterCollection(), day == 1 ? "Standup" : new string('x', 70)));
                properties.Add(new UniqueIdentifier(new ParameterCollection(), "uid-" + day));
                // Only the second event gets a RECURRENCE-ID. It is written after UID and, unlike
                // DTSTART and DTEND, with a trailing Z, although a DateTime of the same kind is
                // passed.
                if (day == 2)
                    properties.Add(new RecurrenceIdentifier(new ParameterCollection(), new DateTime(2024, 3, 2, 9, 0, 0)));
                // Attendees go through the event's Attendees list rather than the property
                // collection, and they are written after all the collection's properties.
                vEvent.Attendees.Add(new Attendee(new ParameterCollection(), "mailto:anna@example.com"));
                calendar.Components.Add(vEvent);
            }
            // This property is added last, yet the expected text writes calendar properties before
            // the first BEGIN:VEVENT.
            calendar.Properties.Add(new NonstandardProperty("X-CARROT-CAL-OWNER", "owner-7"));

            // Every line, the last one included, ends in CRLF.
            Assert.Equal(
                "BEGIN:VCALENDAR\r\nX-CARROT-CAL-OWNER:owner-7\r\n" +
                "BEGIN:VEVENT\r\nDTSTART:20240301T090000\r\nDTEND:20240301T103000\r\nSUMMARY:Standup\r\nUID:uid-1\r\n" +
                "ATTENDEE:mailto:anna@example.com\r\nEND:VEVENT\r\n" +
                "BEGIN:VEVENT\r\nDTSTART:20240302T090000\r\nDTEND:20240302T103000\r\n" +
                "SUMMARY:" + new string('x', 67) + "\r\n xxx\r\nUID:uid-2\r\nRECURRENCE-ID:20240302T090000Z\r\n" +
                "ATTENDEE:mailto:anna@example.com\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n",
                calendar.ToString());
        }

        /// <summary>
        /// Renders each generated date as yyyy-MM-dd HH:mm with the invariant culture and joins the
        /// dates with single spaces, so an empty result gives an empty string. The third argument
        /// is 31 here; ComponentsKeepAllTheirParts passes TotalDatesToGenerate in the same place.
        /// </summary>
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
            // UNTIL is in the compact basic form with a trailing Z, and the rule ends in a
            // semicolon that must not add an empty part.
            var recurrence = new Recurrence("FREQ=DAILY;UNTIL=20240304T000000Z;");
            // DateTime equality compares ticks only, so the Z marker's Kind plays no part in this
            // comparison.
            Assert.Equal(new DateTime(2024, 3, 4), recurrence.DateUntil);
            // The parts are written back in their original order, without the trailing semicolon.
            Assert.Equal("FREQ=DAILY;UNTIL=20240304T000000Z", recurrence.ToString());
        }

        /// <summary>Daily rules start at DTSTART, go forward, stop before UNTIL, count occurrences and keep BYHOUR with BYMINUTE.</summary>
        [Fact]
        public void DailyRecurrenceRulesGenerateTheirDates()
        {
            // The start is a Friday at 09:00, the 1st of the month; the cases below count from it.
            var friday = new DateTime(2024, 3, 1, 9, 0, 0);
            Assert.Equal("2024-03-01 09:00 2024-03-02 09:00 2024-03-03 09:00", Occurrences("FREQ=DAILY;COUNT=3", friday));
            // UNTIL is midnight on the 4th, which is earlier than the 09:00 occurrence that day,
            // so only the 1st to the 3rd remain.
            Assert.Equal("2024-03-01 09:00 2024-03-02 09:00 2024-03-03 09:00", Occurrences("FREQ=DAILY;UNTIL=20240304T000000Z", friday));
            // The Friday start is neither a Monday nor a Wednesday, so it is not listed. The three
            // matches are the next Monday, Wednesday and Monday: the 4th, the 6th and the 11th.
            Assert.Equal("2024-03-04 09:00 2024-03-06 09:00 2024-03-11 09:00", Occurrences("FREQ=DAILY;BYDAY=MO,WE;COUNT=3", friday));
            // BYHOUR and BYMINUTE replace DTSTART's 09:00 with 07:30 on the start day, even though
            // that time is earlier than DTSTART.
            Assert.Equal("2024-03-01 07:30", Occurrences("FREQ=DAILY;COUNT=1;BYHOUR=7;BYMINUTE=30", friday));
        }

        /// <summary>Weekly rules give one date a week (or every other week), also across a new year.</summary>
        [Fact]
        public void WeeklyRecurrenceRulesGenerateOneDatePerWeek()
        {
            var friday = new DateTime(2024, 3, 1, 9, 0, 0);
            // Without BYDAY the weekday of DTSTART is used, which gives the Fridays on the 1st,
            // 8th and 15th.
            Assert.Equal("2024-03-01 09:00 2024-03-08 09:00 2024-03-15 09:00", Occurrences("FREQ=WEEKLY;COUNT=3", friday));
            // INTERVAL=2 skips every other week, so the dates are the 1st and then the 15th.
            Assert.Equal("2024-03-01 09:00 2024-03-15 09:00", Occurrences("FREQ=WEEKLY;INTERVAL=2;COUNT=2", friday));
            // The start is a Monday in mid-December and INTERVAL=2 applies. That week's Monday and
            // Thursday come first, the next week is skipped, and the following pair runs into the
            // new year, so the week count must carry across the year boundary.
            Assert.Equal("2024-12-16 09:00 2024-12-19 09:00 2024-12-30 09:00 2025-01-02 09:00",
                Occurrences("FREQ=WEEKLY;INTERVAL=2;BYDAY=MO,TH;COUNT=4", new DateTime(2024, 12, 16, 9, 0, 0)));
        }

        /// <summary>Monthly and yearly rules skip missing days, cross December, take month and day from DTSTART,
        /// match day codes under a German UI culture and do not hide a rule they cannot expand.</summary>
        [Fact]
        public void MonthlyAndYearlyRecurrenceRulesGenerateTheirDates()
        {
            // November has only 30 days, so BYMONTHDAY=31 yields nothing there and the rule goes
            // from October straight to December. COUNT counts only dates that exist.
            Assert.Equal("2024-10-31 09:00 2024-12-31 09:00 2025-01-31 09:00",
                Occurrences("FREQ=MONTHLY;BYMONTHDAY=31;COUNT=3", new DateTime(2024, 10, 31, 9, 0, 0)));
            // February 29 exists only in leap years, so the second of the two yearly occurrences
            // comes four years after the first.
            Assert.Equal("2024-02-29 09:00 2028-02-29 09:00",
                Occurrences("FREQ=YEARLY;BYMONTH=2;BYMONTHDAY=29;COUNT=2", new DateTime(2024, 2, 29, 9, 0, 0)));
            // With no BYMONTH or BYMONTHDAY, the month and day are taken from DTSTART and the
            // occurrences are one year apart.
            Assert.Equal("2024-03-10 09:00 2025-03-10 09:00", Occurrences("FREQ=YEARLY;COUNT=2", new DateTime(2024, 3, 10, 9, 0, 0)));
            // A rule with two BYMONTH values and a BYMONTHDAY is expected to raise
            // FormatException, not to return a shorter or empty list.
            Assert.Throws<FormatException>(() => Occurrences("FREQ=YEARLY;BYMONTH=1,7;BYMONTHDAY=1;COUNT=2", new DateTime(2024, 1, 1)));

            // The current UI culture is saved so the finally block can restore it for later tests
            // on this thread.
            CultureInfo culture = CultureInfo.CurrentUICulture;
            CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
            try
            {
                // 1TU means the first Tuesday of each month. From a start on Friday the 1st, that
                // is the 5th and then the 2nd of the next month. A German UI culture must not
                // change how TU is matched.
                Assert.Equal("2024-03-05 09:00 2024-04-02 09:00",
                    Occurrences("FREQ=MONTHLY;BYDAY=1TU;COUNT=2", new DateTime(2024, 3, 1, 9, 0, 0)));
            }
            finally
            {
                CultureInfo.CurrentUICulture = culture;
            }
        }

        /// <summary>Text with markup characters stays text in the RDF and xCal output.</summary>
        [Fact]
        public void RdfAndXmlOutputEscapeMarkupInText()
        {
            // Each property here has a value containing & or < characters, and the two URLs carry
            // query strings.
            var properties = new PropertyCollection();
            properties.Add(new Summary(new ParameterCollection(), "Tom & Jerry <b>"));
            properties.Add(new Description(new ParameterCollection(), "a < b & c"));
            properties.Add(new RequestStatus(new ParameterCollection(), "2.0;Done & <ok>"));
            properties.Add(new Categories(new ParameterCollection(), "R&D"));
            properties.Add(new URL(new ParameterCollection(), "http://example.com/?a=1&b=2"));
            properties.Add(new Attachment(new ParameterCollection(), "http://example.com/f?x=1&y=2"));
            var calendar = new Calendar(new PropertyCollection(), new ComponentCollection());
            // The calendar holds a single event, so every element's local name in the output is
            // unique.
            calendar.Components.Add(new VEvent(properties));

            // XDocument.Parse throws if an unescaped & or < reached the markup. ToDictionary keys
            // on local name and throws on a repeated name, so this only works while each element
            // name appears once. Value returns the element's text with entities resolved.
            var rdf = XDocument.Parse(calendar.ToRDF()).Descendants().ToDictionary(e => e.Name.LocalName, e => e.Value);
            var xml = XDocument.Parse(calendar.ToXML()).Descendants().ToDictionary(e => e.Name.LocalName, e => e.Value);

            // The parsed values must equal the original strings, which shows each character was
            // escaped exactly once: not dropped, and not left as &amp; after parsing.
            Assert.Equal("Tom & Jerry <b>", rdf["summary"]);
            Assert.Equal("a < b & c", rdf["description"]);
            Assert.Equal("2.0;Done & <ok>", rdf["request-status"]);
            Assert.Equal("R&D", rdf["categories"]);
            Assert.Equal("http://example.com/?a=1&b=2", rdf["url"]);
            Assert.Equal("http://example.com/f?x=1&y=2", rdf["attach"]);
            // Only the URL is checked in the xCal output.
            Assert.Equal("http://example.com/?a=1&b=2", xml["url"]);
        }

        /// <summary>Address parameters take the quoted values (and lists) of RFC 2445 and write them quoted.</summary>
        [Fact]
        public void ParametersTakeQuotedAddresses()
        {
            // Parameter.Create receives the value with its quotes, and ToString writes the quotes
            // back.
            Assert.Equal("ALTREP=\"http://example.com/note.html\"", Parameter.Create("ALTREP", "\"http://example.com/note.html\"").ToString());
            // A comma-separated list of quoted addresses becomes two groups, and ToString joins
            // them again with the same commas and quotes.
            var member = (Member)Parameter.Create("MEMBER", "\"mailto:dev@example.com\",\"mailto:ops@example.com\"");
            Assert.Equal(2, member.Groups.Count);
            Assert.Equal("MEMBER=\"mailto:dev@example.com\",\"mailto:ops@example.com\"", member.ToString());
            // For DELEGATED-FROM and DELEGATED-TO, the first entry's ToString gives the address
            // without its quotes.
            Assert.Equal("mailto:anna@example.com", ((DelegatedFrom)Parameter.Create("DELEGATED-FROM", "\"mailto:anna@example.com\"")).Delegators[0].ToString());
            Assert.Equal("mailto:bob@example.com", ((DelegatedTo)Parameter.Create("DELEGATED-TO", "\"mailto:bob@example.com\"")).Delegators[0].ToString());
        }

        /// <summary>Property values in their standard forms are read as what they mean.</summary>
        [Fact]
        public void PropertiesReadStandardValues()
        {
            var binary = new ParameterCollection();
            // ENCODING=BASE64 together with VALUE=BINARY makes the attachment value inline data
            // rather than a reference.
            binary.Add(Parameter.Create("ENCODING", "BASE64"));
            binary.Add(Parameter.Create("VALUE", "BINARY"));
            var attachment = new Attachment(binary, "SGVsbG8=");
            // BinaryAttchmentData holds the decoded bytes, while Value keeps the encoded text
            // exactly as given.
            Assert.Equal("Hello", System.Text.Encoding.ASCII.GetString(attachment.BinaryAttchmentData));
            Assert.Equal("SGVsbG8=", attachment.Value);

            // The trailing Z is accepted, and because DateTime equality ignores Kind, only the
            // date and time fields are compared.
            Assert.Equal(new DateTime(2024, 3, 1, 9, 30, 15), new DateTimeStamp(new ParameterCollection(), "20240301T093015Z").DateTime);

            var dateTime = new ParameterCollection();
            // With VALUE=DATE-TIME the trigger value is an absolute time rather than a duration,
            // and it is read into DateTime.
            dateTime.Add(Parameter.Create("VALUE", "DATE-TIME"));
            Assert.Equal(new DateTime(2024, 3, 1, 8, 45, 0), new Trigger(dateTime, "20240301T084500Z").DateTime);

            // The German culture uses a comma as its decimal separator, yet GEO must still read
            // the dot in 37.5. The culture is restored in finally.
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                var geo = new GEO(new ParameterCollection(), "37.5;-122.25");
                // 37.5 is exactly representable as a float, so direct equality holds.
                Assert.Equal(37.5f, geo.Lattitude);
                // Value returns the original text rather than a reformatted number.
                Assert.Equal("37.5;-122.25", geo.Value);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        /// <summary>Valid values pass validation and are written back as they were given.</summary>
        [Fact]
        public void PropertiesValidateAndWriteStandardValues()
        {
            var period = new ParameterCollection();
            // VALUE=PERIOD allows a start time and a duration separated by a slash.
            period.Add(Parameter.Create("VALUE", "PERIOD"));
            // The test passes only if Validate returns without throwing.
            new RecurrenceDate(period, "20240301T090000Z/PT1H").Validate();
            // This is a signed duration, 15 minutes before, and Value keeps both the sign and the
            // form.
            var before = new Trigger(new ParameterCollection(), "-PT15M");
            before.Validate();
            Assert.Equal("-PT15M", before.Value);
            // A zero duration must also pass validation and stay as PT0S.
            var atStart = new Trigger(new ParameterCollection(), "PT0S");
            atStart.Validate();
            Assert.Equal("PT0S", atStart.Value);

            // The integer constructor writes the name, a colon, the number and CRLF.
            Assert.Equal("REPEAT:3\r\n", new Repeat(new ParameterCollection(), 3).ToString());
            // REQUEST-STATUS keeps its text both with a code alone and with a code plus a
            // description.
            Assert.Equal("2.0", new RequestStatus(new ParameterCollection(), "2.0").Value);
            Assert.Equal("2.0;Success", new RequestStatus(new ParameterCollection(), "2.0;Success").Value);
        }

        /// <summary>Components keep every recurrence, attendee, category and alarm they are given.</summary>
        [Fact]
        public void ComponentsKeepAllTheirParts()
        {
            var start = new DateTime(2024, 3, 4, 9, 0, 0);
            // Two rules, each limited by COUNT=2.
            var rules = new[] { "FREQ=DAILY;COUNT=2", "FREQ=WEEKLY;COUNT=2" }.Select(r => new RecurrenceRule(new ParameterCollection(), r)).ToArray();
            var properties = new PropertyCollection();
            properties.Add(new DateTimeStart(new ParameterCollection(), start));
            // This RDATE has no zone suffix, and it comes first in the expected list.
            properties.Add(new RecurrenceDate(new ParameterCollection(), "20240320T090000"));
            properties.Add(rules[0]);
            properties.Add(rules[1]);
            var vEvent = new VEvent(properties);
            // ToBindable is called before RecurrenceDateTimes is read; the alarm below follows the
            // same order before Attendees is read.
            vEvent.ToBindable();
            // Expected order is the RDATE first, then each rule's dates in the order the rules
            // were added, all expanded from the same start. From Monday the 4th, the daily rule
            // gives the 4th and 5th and the weekly rule the 4th and 11th, so the 4th is expected
            // twice.
            var expected = new[] { new DateTime(2024, 3, 20, 9, 0, 0) }
                .Concat(rules.SelectMany(r => Recurrence.GenerateRecurrenceDates(r.Recurrence, start, vEvent.TotalDatesToGenerate).Cast<DateTime>()));
            Assert.Equal(expected, vEvent.RecurrenceDateTimes.Cast<DateTime>());

            // A single category is written as just its text, with no separator.
            vEvent.Categories.Add("Work");
            Assert.Equal("Work", vEvent.Categories.ToString());

            var alarmProperties = new PropertyCollection();
            // The name is fully qualified because both System and JalriZo.iCalendar.Properties are
            // imported, and each has an Action type.
            alarmProperties.Add(new JalriZo.iCalendar.Properties.Action(new ParameterCollection(), "EMAIL"));
            alarmProperties.Add(new Attendee(new ParameterCollection(), "mailto:anna@example.com"));
            // Two ATTENDEE properties in one collection must both appear in Attendees after
            // ToBindable.
            alarmProperties.Add(new Attendee(new ParameterCollection(), "mailto:bob@example.com"));
            var alarm = new VAlarm(alarmProperties);
            alarm.ToBindable();
            Assert.Equal(2, alarm.Attendees.Count);

            var alarms = new ComponentCollection();
            alarms.Add(alarm);
            // Component.Create builds a VTODO by name, and the components passed to it are written
            // inside it as nested VALARM blocks.
            Assert.Contains("BEGIN:VALARM", Component.Create("VTODO", new PropertyCollection(), alarms).ToString());
        }

        /// <summary>A zone with daylight saving: standard time from the autumn change, daylight time from the spring one; found by its TZID.</summary>
        [Fact]
        public void TimeZoneHasStandardAndDaylightRules()
        {
            // VTimeZone.TimeZone turns a System.TimeZone into a VTIMEZONE with a STANDARD and a
            // DAYLIGHT subcomponent.
            var zone = VTimeZone.TimeZone(new CentralEuropeanZone());
            // GetDaylightChanges uses the same change days every year, so the expected DTSTART
            // values only need the current year.
            int year = DateTime.Now.Year;
            // STANDARD starts when daylight time ends, and DAYLIGHT starts when it begins.
            // TZOFFSETFROM and TZOFFSETTO swap between the two, for example +0200 to +0100 in
            // autumn. The daylight TZNAME is StandardName with " (DST)" appended, not
            // DaylightName.
            Assert.Equal(
                "BEGIN:VTIMEZONE\r\nTZID:CET\r\n" +
                "BEGIN:STANDARD\r\nTZNAME:CET\r\nDTSTART:" + year + "1027T030000\r\nTZOFFSETTO:+0100\r\nTZOFFSETFROM:+0200\r\nEND:STANDARD\r\n" +
                "BEGIN:DAYLIGHT\r\nTZNAME:CET (DST)\r\nDTSTART:" + year + "0331T020000\r\nTZOFFSETTO:+0200\r\nTZOFFSETFROM:+0100\r\nEND:DAYLIGHT\r\n" +
                "END:VTIMEZONE\r\n",
                zone.ToString());

            var zones = new VTimeZoneCollection();
            zones.Add(zone);
            // Looking up by TZID returns the very instance that was added.
            Assert.Same(zone, zones.FindTimeZoneByTZID("CET"));
        }

        /// <summary>Daylight saving from 31 March 02:00 to 27 October 03:00, one hour ahead of UTC+1.</summary>
        private sealed class CentralEuropeanZone : TimeZone
        {
            public override string StandardName => "CET";
            public override string DaylightName => "CEST";

            /// <summary>
            /// Only the year comes from the argument, and DaylightTime's third argument is the
            /// one-hour shift.
            /// </summary>
            public override System.Globalization.DaylightTime GetDaylightChanges(int year) =>
                new System.Globalization.DaylightTime(new DateTime(year, 3, 31, 2, 0, 0), new DateTime(year, 10, 27, 3, 0, 0), TimeSpan.FromHours(1));

            /// <summary>
            /// The base class's IsDaylightSavingTime checks the time against GetDaylightChanges for
            /// that year. The offset is therefore two hours inside the window and one hour outside
            /// it.
            /// </summary>
            public override TimeSpan GetUtcOffset(DateTime time) =>
                TimeSpan.FromHours(IsDaylightSavingTime(time) ? 2 : 1);
        }
    }
}
