/*
 * Defines the participation-status parameter, which holds a trimmed value and exposes seven
 * standard status names as static strings; the parameterless constructor sets only the name,
 * leaving Value null.
 */
namespace JalriZo.iCalendar.Parameters
{
    public sealed class ParticipationStatus : Parameter
    {
        private static string _needsAction = "NEEDS-ACTION";
        private static string _accepted = "ACCEPTED";
        private static string _declined = "DECLINED";
        private static string _tentative = "TENTATIVE";
        private static string _delegated = "DELEGATED";
        private static string _completed = "COMPLETED";
        private static string _inProcess = "IN-PROCESS";
        private string _value;

        public ParticipationStatus()
        {
            Name = Parameter.ParticipationStatus;
        }

        public ParticipationStatus(string parameterValue) : this()
        {
            // Any text is kept as it stands after trimming, including values outside the seven
            // names; letter case is also kept, because nothing converts it.
            _value = parameterValue.Trim();
        }

        public static string NeedsAction => _needsAction;

        public static string Accepted => _accepted;

        public static string Declined => _declined;

        public static string Tentative => _tentative;

        public static string Delegated => _delegated;

        public static string Completed => _completed;

        public static string InProcess => _inProcess;

        public override string Value => _value;
    }
}
