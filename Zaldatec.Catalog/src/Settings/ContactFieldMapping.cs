namespace Zaldatec.Catalog.Settings
{
    /// <summary>
    /// A column of the contacts sent to the Catalog: an Active Directory attribute, or a constant text.
    /// </summary>
    public class ContactFieldMapping
    {
        /// <summary>
        /// For a constant, value is the text without its quotes; otherwise it is an attribute name.
        /// </summary>
        public ContactFieldMapping(string value, bool isConstant)
        {
            Value = value;
            IsConstant = isConstant;
        }

        public string Value { get; private set; }
        public bool IsConstant { get; private set; }
    }
}
