/*
 * Newtonsoft.Json target for a contact list response: the "odata.metadata" string goes into Type
 * and the "value" array becomes AzureAdContacts.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Zaldatec.Catalog.Providers.Model
{
    public class AzureContactResponse
    {
        [JsonProperty("odata.metadata")]
        public string Type { get; set; }
        [JsonProperty("value")]
        public IEnumerable<AzureAdContact> AzureAdContacts { get; set; }
    }
}
