/*
 * Converts UTC offsets between tick counts and the +HHMM or +HHMMSS text form.
 */
namespace JalriZo.iCalendar {
    using System;

    /// <summary>
    /// UTC-OFFSET values (+HHMM or +HHMMSS), held as ticks.
    /// </summary>
    public sealed class UTCOffsetFormat {

        private UTCOffsetFormat() {
        }

        public static string Format(long offset) {
            TimeSpan span = TimeSpan.FromTicks(Math.Abs(offset));
            // For example, -198000000000 ticks gives an absolute span of 5.5 hours;
            // (int)TotalHours is 5 and Minutes is 30, so the text is "-0530". Seconds are appended
            // only when they are nonzero.
            string value = string.Format("{0}{1:00}{2:00}", offset < 0 ? '-' : '+', (int)span.TotalHours, span.Minutes);
            if (span.Seconds != 0) {
                value += string.Format("{0:00}", span.Seconds);
            }
            return value;
        }

        public static long Parse(string offsetString) {
            // Fixed positions: "+0530" gives 5 hours and 30 minutes. Only a length of 7 or more
            // adds seconds. Strings shorter than 5 characters make Substring throw.
            int hours = Convert.ToInt32(offsetString.Substring(1, 2));
            int minutes = Convert.ToInt32(offsetString.Substring(3, 2));
            int seconds = offsetString.Length >= 7 ? Convert.ToInt32(offsetString.Substring(5, 2)) : 0;

            long offset = new TimeSpan(hours, minutes, seconds).Ticks;
            return offsetString[0] == '-' ? -offset : offset;
        }
    }
}
