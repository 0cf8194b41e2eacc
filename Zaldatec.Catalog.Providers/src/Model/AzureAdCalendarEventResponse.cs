using System.Collections.Generic;
using Newtonsoft.Json;

namespace Zaldatec.Catalog.Providers.Model
{
    /// <summary>
    /// JSON object returned by the Outlook REST API (v2.0) for a calendar view or its changes.
    /// </summary>
    public class AzureAdCalendarEventResponse
    {
        [JsonProperty("@odata.context")]
        public string Context { get; set; }

        /// <summary>
        /// Set while more pages follow; request it until a page carries DeltaLink instead.
        /// </summary>
        [JsonProperty("@odata.nextLink")]
        public string NextLink { get; set; }

        /// <summary>
        /// Comes on the last page; requesting it later returns only the changes since then.
        /// </summary>
        [JsonProperty("@odata.deltaLink")]
        public string DeltaLink { get; set; }

        [JsonProperty("value")]
        public IEnumerable<AzureAdCalendarEvent> AzureAdCalendarEvents { get; set; }
    }
}
