/*
 * Sets or removes the Exchange impersonation header on a binding. Impersonate replaces any earlier
 * header with one naming the mailbox by primary SMTP address, so later calls on that binding act
 * as that user; ClearImpersonation sets it to null so calls run as the binding's own account.
 */
using Zaldatec.Catalog.Providers.Exchange2010WebServices;

namespace Zaldatec.Catalog.Providers.Ews2010
{
    internal static class Exchange2010ServiceBindingExtensions
    {
        public static void Impersonate(this ExchangeServiceBinding binding, string email)
        {
            var impersonation = new ExchangeImpersonationType();

            var sid = new ConnectingSIDType();
            sid.ItemElementName = ItemChoiceType.PrimarySmtpAddress;
            sid.Item = email;

            impersonation.ConnectingSID = sid;

            binding.ExchangeImpersonation = impersonation;
        }

        public static void ClearImpersonation(this ExchangeServiceBinding binding)
        {
            binding.ExchangeImpersonation = null;
        }
    }
}
