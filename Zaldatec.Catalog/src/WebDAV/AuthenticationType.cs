namespace Zaldatec.Catalog.WebDAV
{
    #region Enumerators
    /// <summary>
    /// Specifies what kind of authentication/authorization to use when connecting to the Web service.
    /// </summary>
    public enum AuthenticationType
    {
        /// <summary>
        /// Basic authentication works by passing the credentials in clear text (base64 encoded) to the server.
        /// </summary>
        Basic,

        /// <summary>
        /// Basic authentication works by passing the incapsulated credentials to the server.
        /// </summary>
        Digest,

        /// <summary>
        /// NTLM/Windows authentication works by passing a hashed value of the credentials to the server.
        /// </summary>
        Ntlm,

        /// <summary>
        /// Kerberos authentication works by seeking telicket cache for the credentials and grant an access.
        /// </summary>
        Kerberos,

        /// <summary>
        /// Form-Based Authentication works by passing the multipart form submission to the server, typically used bu Microsoft Exchange.
        /// </summary>
        FormBasedAuthentication
    }
    #endregion
}
