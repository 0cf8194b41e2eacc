/*
 * Holds the RSVP flag as a bool, either parsed from text or given directly, and writes it back in
 * upper case.
 */
namespace JalriZo.iCalendar.Parameters
{
    public sealed class RSVP : Parameter
    {
        /// <summary>
        /// Convert.ToBoolean accepts "true" or "false" in any letter case after trimming; any other
        /// text throws FormatException.
        /// </summary>
        public RSVP(string parameterValue) : this(System.Convert.ToBoolean(parameterValue.Trim())) { }

        private bool _rsvp = false;

        public RSVP(bool parameterValue)
        {
            Name = Parameter.RSVP;
            _rsvp = parameterValue;
        }

        public bool IsRSVP => _rsvp;

        /// <summary>
        /// bool.ToString gives "True" or "False", so the written value is "TRUE" or "FALSE".
        /// </summary>
        public override string Value => _rsvp.ToString().ToUpper();
    }
}
