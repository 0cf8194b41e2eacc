/*
 * Defines the parameter that ties a value to the start or the end, checking text input against
 * those two names.
 */
using System;

namespace JalriZo.iCalendar.Parameters
{
    public sealed class Related : Parameter
    {
        private static string _start = "START";
        private static string _end = "END";
        private string _value;

        public Related()
        {
            Name = Parameter.Related;
        }

        public Related(string parameterValue) : this()
        {
            _value = parameterValue.Trim();
            // Only "START" or "END" pass, compared exactly after trimming; anything else,
            // including lower case, throws, so no instance built from text holds another value.
            if (!_start.Equals(_value) && !_end.Equals(_value))
            {
                throw new ArgumentOutOfRangeException("Invalid value: " + _value);
            }
        }

        public static string Start => _start;

        public static string End => _end;

        public override string Value => _value;
    }
}
