using System;

namespace Zaldatec.Catalog.Providers
{
    /// <summary>
    /// The Exchange 2010 provider could not do what it was asked.
    /// </summary>
    public class Exchange2010ProviderException : Exception
    {
        /// <summary>
        /// Keeps the underlying failure as the inner exception.
        /// </summary>
        public Exchange2010ProviderException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
