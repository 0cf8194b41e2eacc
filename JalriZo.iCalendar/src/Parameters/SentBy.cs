/*
 * Holds the sent-by parameter as a Uri, built either from text passed through StringUtils.Unquote
 * or given directly, and passes it to StringUtils.Quote on output.
 */
using System;

namespace JalriZo.iCalendar.Parameters
{
    public sealed class SentBy : Parameter
    {
        private Uri _address;

        public SentBy()
        {
            Name = Parameter.SentBy;
        }

        public SentBy(string parameterValue) : this()
        {
            // new Uri throws UriFormatException when the text is not a valid absolute URI; with
            // the parameterless constructor, Address stays null.
            _address = new Uri(StringUtils.Unquote(parameterValue.Trim()));
        }

        public SentBy(Uri sentBy) : this()
        {
            _address = sentBy;
        }

        public Uri Address => _address;

        public override string Value => StringUtils.Quote(Address);
    }
}
