namespace Zaldatec.Catalog.Config
{
    #region Enumerators
    /// <summary>
    /// Indicates what kind of change is occuring.
    /// </summary>
    /// <remarks>Used by the ProfileChangeEvent object when a change to an attended profile is being performed.</remarks>
    public enum ProfileChangeType
    {
        /// <summary>
        /// Indicates that the name of the profile is changed.
        /// </summary>
        Name,

        /// <summary>
        /// Indicates that the editability of the profile is changing.
        /// </summary>
        ReadOnly,

        /// <summary>
        /// Indicates that the value of an entry is changing.
        /// </summary>
        SetValue,

        /// <summary>
        /// Indicates that an entry is being removed.
        /// </summary>
        RemoveEntry,

        /// <summary>
        /// Indicates that a section (including its entries) is being removed.
        /// </summary>
        RemoveSection,

        /// <summary>
        /// Indicates a change other than the ones above.
        /// </summary>
        Other
    }
    #endregion
}
