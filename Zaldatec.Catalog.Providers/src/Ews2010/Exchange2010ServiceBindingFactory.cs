/*
 * Hands out one shared ExchangeServiceBinding, reconfigured on every Create call. When
 * impersonation is on, the header names the given email; when off, any header is cleared and the
 * email is ignored. Every call also pins the requested server version to Exchange2010. Because the
 * same instance is returned each time, a later Create changes the header seen by holders of
 * earlier results.
 */
using Zaldatec.Catalog.Providers.Exchange2010WebServices;

namespace Zaldatec.Catalog.Providers.Ews2010
{
    internal class Exchange2010ServiceBindingFactory : IExchangeServiceBindingFactory
    {
        private readonly ExchangeServiceBinding binding;

        private readonly bool impersonate;

        public Exchange2010ServiceBindingFactory(ExchangeServiceBinding binding, bool impersonate)
        {
            this.binding = binding;
            this.impersonate = impersonate;
        }

        public ExchangeServiceBinding Create(string impersonateEmail)
        {
            if (impersonate)
            {
                this.binding.Impersonate(impersonateEmail);
            }
            else
            {
                this.binding.ClearImpersonation();
            }

            binding.RequestServerVersionValue = new RequestServerVersion() {Version = ExchangeVersionType.Exchange2010};

            return binding;
        }
    }
}
