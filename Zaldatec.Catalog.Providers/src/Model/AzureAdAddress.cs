namespace Zaldatec.Catalog.Providers.Model
{
    /// <summary>
    /// A physical address as the Outlook REST API (v2.0) returns it.
    /// </summary>
    public class AzureAdAddress
    {
        public string Street { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        /// <summary>
        /// A single country-or-region field, where AzureAdContact has Country.
        /// </summary>
        public string CountryOrRegion { get; set; }

        public string PostalCode { get; set; }
    }
}
