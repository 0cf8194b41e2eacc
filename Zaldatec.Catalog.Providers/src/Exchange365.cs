using Zaldatec.Catalog.Settings;

namespace Zaldatec.Catalog.Providers
{
    /// <summary>
    /// Exchange Online (Office 365) provider: the Exchange 2010 provider, its EWS address being Exchange Online's.
    /// </summary>
    public class Exchange365 : Exchange2010
    {
        /// <summary>
        /// Adds nothing to Exchange2010; both constructors only pass their arguments to the base.
        /// </summary>
        public Exchange365(ExchangeSyncSettings settings, IAuditing audit)
            : base(settings, audit)
        {
        }

        public Exchange365(ExchangeSyncSettings settings, IAuditing audit, Statics.ILogger logger)
            : base(settings, audit, logger)
        {
        }
    }
}
