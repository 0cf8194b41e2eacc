/*
 * Represents an attachment property whose content is one of a URI, raw text or binary data,
 * depending on which constructor is used. Built from text, it decodes base64 into bytes only when
 * the parameters declare both a base64 encoding and a binary value type; otherwise it keeps the
 * text. Value turns whichever form is held back into text, and ToRDF writes that text escaped
 * inside an element.
 */
using System;
using System.Security;
using System.Text;

using JalriZo.iCalendar.Parameters;

namespace JalriZo.iCalendar.Properties
{
    public sealed class Attachment : Property
    {
        private string _value;
        private Uri _uri;
        private byte[] _binaryAttchmentData;

        public Attachment(ParameterCollection parameters, string parameterValue) : base(Property.Attachment, parameters)
        {
            // The parameters are read at once, so this constructor needs a non-null collection;
            // each lookup takes the first parameter with that name.
            Parameter encoding = Parameters.FindParameterByName(Parameter.Encoding);
            Parameter dataType = Parameters.FindParameterByName(Parameter.ValueDataType);

            // Both conditions are needed: a base64 encoding alone, or a binary type alone, leaves
            // the text undecoded; the comparisons are exact, so values in other letter case do not
            // match.
            if (encoding != null && JalriZo.iCalendar.Parameters.Encoding.Base64.Equals(encoding.Value) &&
                dataType != null && JalriZo.iCalendar.Parameters.ValueDataType.Binary.Equals(dataType.Value))
            {
                // Malformed base64 makes Convert.FromBase64String throw FormatException.
                _binaryAttchmentData = Convert.FromBase64String(parameterValue.Trim());
            }
            else
            {
                _value = parameterValue;
            }
        }

        public Attachment(ParameterCollection parameters, byte[] attchmentData) : base(Property.Attachment, parameters)
        {
            _binaryAttchmentData = attchmentData;
        }

        public Attachment(ParameterCollection parameters, Uri uri) : base(Property.Attachment, parameters)
        {
            _uri = uri;
        }

        public byte[] BinaryAttchmentData => _binaryAttchmentData;

        public Uri Uri => _uri;

        public override string Value
        {
            get
            {
                // The order matters: a URI wins, then raw text, then the bytes re-encoded as
                // base64; when none is set, the result is null.
                if (_uri != null)
                    return _uri.ToString();
                else if (_value != null)
                    return _value;
                else if (_binaryAttchmentData != null)
                    return Convert.ToBase64String(_binaryAttchmentData);

                return null;
            }
        }

        public override void Validate()
        {
            base.Validate();

            // After the base checks, this allows at most one format-type parameter.
            Parameter.ValidateOneOrLess(Parameter.FormatType, Parameters);
        }

        /// <summary>
        /// Returns the attachment as a simple RDF element.
        /// </summary>
        /// <returns></returns>
        public override string ToRDF()
        {
            StringBuilder output = new StringBuilder();
            output.Append(string.Format("<{0}>", Name.ToLower()));

            if (Parameters != null)
                output.Append(Parameters.ToRDF());

            // Set the value
            output.Append(SecurityElement.Escape(Value));

            output.Append(string.Format("</{0}>\n", Name.ToLower()));

            return output.ToString();
        }
    }
}
