/*
 * Defines the action property of an alarm, which stores its text value unchanged and offers the
 * four standard action names as static strings; it can also write itself as a small RDF element.
 */
using System;
using System.Text;

namespace JalriZo.iCalendar.Properties
{
    public sealed class Action : Property
    {
        private static string _audio = "AUDIO";
        private static string _display = "DISPLAY";
        private static string _email = "EMAIL";
        private static string _procedure = "PROCEDURE";

        private string _value = string.Empty;

        public Action(ParameterCollection parameters, string parameterValue) : base(Property.Action, parameters)
        {
            // The text is stored without trimming or checking, unlike the parameter types that
            // trim their input.
            _value = parameterValue;
        }

        public static string Audio => _audio;

        public static string Display => _display;

        public static string Email => _email;

        public static string Procedure => _procedure;

        public override string Value => _value;

        /// <summary>
        /// Returns the action as a simple RDF element.
        /// </summary>
        /// <returns></returns>
        public override string ToRDF()
        {
            StringBuilder output = new StringBuilder();
            // The element name is the property name in lower case; the element wraps the
            // parameters' RDF followed by the value and ends with a newline, and with no
            // parameters only the value sits inside.
            output.Append(string.Format("<{0}>", Name.ToLower()));

            if (Parameters != null)
                output.Append(Parameters.ToRDF());

            // Set the value
            output.Append(Value);

            output.Append(string.Format("</{0}>\n", Name.ToLower()));

            return output.ToString();
        }
    }
}
