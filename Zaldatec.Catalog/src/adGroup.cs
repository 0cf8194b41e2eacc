namespace Zaldatec.Catalog
{
    /// <summary>
    /// An Active Directory group.
    /// </summary>
    public class adGroup
    {
        /// <summary>
        /// Both names default to empty strings, not null.
        /// </summary>
        public string Name { get; set; } = "";
        public string DistinguishedName { get; set; } = "";
    }
}
