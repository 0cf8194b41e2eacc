/*
 * Newtonsoft.Json models for e-mail data. The response type maps the OData "odata.context",
 * "odata.nextLink" and "value" fields, and the smaller types hold a body and a name-address pair.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Zaldatec.Catalog.Providers.Model
{
    /// <summary>
    /// JSON object returned by Azure AD that represents a set of e-mails.
    /// </summary>
    public class AzureAdEmailResponse
    {
        [JsonProperty("odata.context")]
        public string Context { get; set; }

        /// <summary>
        /// Under OData, this is the link to the next page of results. If the JSON lacks it, the
        /// property stays null.
        /// </summary>
        [JsonProperty("odata.nextLink")]
        public string NextLink { get; set; }

        [JsonProperty("value")]
        public IEnumerable<AzureAdEmail> AzureAdEmails { get; set; }
    }

    public class AzureAdEmailBody
    {
        public string ContentType { get; set; }

        public string Content { get; set; }
    }

    public class AzureAdEmailAddress
    {
        public string Name { get; set; }

        public string Address { get; set; }
    }

    public class AzureAdEmailCorrespondent
    {
        public AzureAdEmailAddress EmailAddress { get; set; }
    }
}
