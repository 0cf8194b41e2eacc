namespace Zaldatec.Catalog.WebDAV
{
    #region Enumerators
    /// <summary>
    /// Specifies which protocol to use when connecting to the Web service.
    /// </summary>
    public enum ConnectionProtocol
    {
        /// <summary>
        /// Explicit values keep Http at 0, the default for an unset field.
        /// </summary>
        Http = 0,
        Https = 1
    }
    #endregion
}
