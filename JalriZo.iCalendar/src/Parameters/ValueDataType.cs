/*
 * Defines the VALUE parameter, which names the data type of a property value, with fourteen
 * standard type names available as static strings. Built from text, it keeps the trimmed input
 * without checking it against those names. Attachment reads this parameter and decodes its data
 * from base64 only when this value equals Binary and a base64 encoding parameter is also present.
 */
namespace JalriZo.iCalendar.Parameters
{
    public sealed class ValueDataType : Parameter
    {
        private static string _binary = "BINARY";
        private static string _boolean = "BOOLEAN";
        private static string _calendarAddress = "CAL-ADDRESS";
        private static string _date = "DATE";
        private static string _dateTime = "DATE-TIME";
        private static string _duration = "DURATION";
        private static string _float = "FLOAT";
        private static string _integer = "INTEGER";
        private static string _period = "PERIOD";
        private static string _recurrence = "RECUR";
        private static string _text = "TEXT";
        private static string _time = "TIME";
        private static string _URI = "URI";
        private static string _UTCOffset = "UTC-OFFSET";

        /// <summary>
        /// Starts as an empty string rather than null, so a parameterless instance reports an empty
        /// Value, whereas the other parameter types here report null.
        /// </summary>
        private string _value = string.Empty;

        public ValueDataType()
        {
            Name = Parameter.ValueDataType;
        }

        public ValueDataType(string parameterValue) : this()
        {
            // Letter case is kept, so "binary" will not match Binary in the exact comparison
            // Attachment makes.
            _value = parameterValue.Trim();
        }

        public static string Binary => _binary;

        public static string Boolean => _boolean;

        public static string CalendarAddress => _calendarAddress;

        public static string Date => _date;

        public static string DateTime => _dateTime;

        public static string Duration => _duration;

        public static string Float => _float;

        public static string Integer => _integer;

        public static string Period => _period;

        public static string Recurrence => _recurrence;

        public static string Text => _text;

        public static string Time => _time;

        public static string URI => _URI;

        public static string UTCOffset => _UTCOffset;

        public override string Value => _value;
    }
}
