namespace Zaldatec.Catalog.DataAccess
{
    #region Enumerators
    /// <summary>
    /// Used when doing translation between the real properties and attribute names.
    /// </summary>
    /// <remarks>Standard translations conform to how X.400 is represented in Microsoft Outlook.</remarks>
    public enum TranslationOptions
    {
        /// <summary>
        /// Translated names are added to the core property collection (duplicate values are allowed).
        /// </summary>
        NamesAndTranslation = 0,

        /// <summary>
        /// Only the core property names are provided by this view.
        /// </summary>
        NamesOnly = 1,

        /// <summary>
        /// Only the translated values of the core properties will show in this view.
        /// </summary>
        /// <remarks>Properties in this view can not be set.</remarks>
        TranslationOnly = 2
    }
    #endregion
}
