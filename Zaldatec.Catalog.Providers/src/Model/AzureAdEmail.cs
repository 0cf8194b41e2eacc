using System;
using System.Collections.Generic;

namespace Zaldatec.Catalog.Providers.Model
{
    /// <summary>
    /// A message as the Outlook REST API (v2.0) returns it.
    /// </summary>
    public class AzureAdEmail
    {
        public string Id { get; set; }

        public string Subject { get; set; }

        public AzureAdEmailBody Body { get; set; }

        public AzureAdEmailCorrespondent From { get; set; }

        public IEnumerable<AzureAdEmailCorrespondent> ToRecipients { get; set; }

        /// <summary>
        /// Nullable so a message lacking this field deserializes as null rather than
        /// DateTime.MinValue.
        /// </summary>
        public DateTime? ReceivedDateTime { get; set; }
    }
}
