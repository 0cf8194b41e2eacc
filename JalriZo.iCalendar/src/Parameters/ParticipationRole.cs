/*
 * Defines the participation-role parameter, which stores whatever trimmed text it is given and
 * offers the four standard role names as static strings for callers to compare against or pass in.
 */
namespace JalriZo.iCalendar.Parameters
{
    public sealed class ParticipationRole : Parameter
    {
        private static string _chair = "CHAIR";
        private static string _requiredParticipant = "REQ-PARTICIPANT";
        private static string _optionalParticipant = "OPT-PARTICIPANT";
        private static string _nonParticipant = "NON-PARTICIPANT";
        private string _value;

        public ParticipationRole()
        {
            Name = Parameter.ParticipationRole;
        }

        public ParticipationRole(string parameterValue) : this()
        {
            // The text is not checked against the static names, so any role text is kept; a null
            // argument throws when Trim is called.
            _value = parameterValue.Trim();
        }

        public static string Chair => _chair;

        public static string RequiredParticipant => _requiredParticipant;

        public static string OptionalParticipant => _optionalParticipant;

        public static string NonParticipant => _nonParticipant;

        public override string Value => _value;
    }
}
