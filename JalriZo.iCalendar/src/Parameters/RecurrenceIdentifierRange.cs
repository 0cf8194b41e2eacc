/*
 * Defines the recurrence-range parameter, which accepts only the two range names and rejects
 * anything else when it is built from text.
 */
using System;

namespace JalriZo.iCalendar.Parameters
{
    public sealed class RecurrenceIdentifierRange : Parameter
    {
        private static string _thisAndPrior = "THISANDPRIOR";
        private static string _thisAndFuture = "THISANDFUTURE";
        private string _value;

        public RecurrenceIdentifierRange()
        {
            Name = Parameter.RecurrenceIdentifierRange;
        }

        public RecurrenceIdentifierRange(string parameterValue) : this()
        {
            _value = parameterValue.Trim();
            // The comparison is exact and case-sensitive after trimming: " THISANDFUTURE " passes,
            // while "ThisAndFuture" throws ArgumentOutOfRangeException.
            if (!_thisAndPrior.Equals(_value) && !_thisAndFuture.Equals(_value))
            {
                throw new ArgumentOutOfRangeException("Invalid value: " + _value);
            }
        }

        public static string ThisAndPrior => _thisAndPrior;

        public static string ThisAndFuture => _thisAndFuture;

        public override string Value => _value;
    }
}
