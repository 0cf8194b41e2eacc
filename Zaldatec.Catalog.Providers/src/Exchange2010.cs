using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Zaldatec.Catalog.ActiveDirectory;
using Zaldatec.Catalog.Providers.Ews2010;
using Zaldatec.Catalog.Providers.Exchange2010ChangesCollector;
using Zaldatec.Catalog.Providers.Exchange2010WebServices;
using Zaldatec.Catalog.Settings;

namespace Zaldatec.Catalog.Providers
{
    /// <summary>
    /// Exchange 2010/2013/2016 provider: contacts from Active Directory, calendars and their changes through EWS.
    /// </summary>
    public class Exchange2010 : Exchange, IExchange2010CalendarChangesCollectorFactory
    {
        private readonly Statics.ILogger _logger;
        /// <summary>
        /// Built once, on the first connector, because building it sets a process-wide callback and
        /// may query Active Directory.
        /// </summary>
        private readonly Lazy<NetworkCredential> _credentials;

        public Exchange2010(ExchangeSyncSettings settings, IAuditing audit)
            : this(settings, audit, Statics.GetLogger())
        {
        }

        public Exchange2010(ExchangeSyncSettings settings, IAuditing audit, Statics.ILogger logger)
            : base(settings, audit)
        {
            // A null logger falls back to the shared one rather than failing later.
            _logger = logger ?? Statics.GetLogger();
            _credentials = new Lazy<NetworkCredential>(CreateCredentials);
        }

        /// <summary>
        /// Gets the calendar items of the contact's mailbox (its first e-mail address) between the given times.
        /// </summary>
        public IEnumerable<CalendarItemType> GetCalendarItems(vCard contact, DateTime from, DateTime to)
        {
            return CreateConnector().GetCalendarItems(GetMailbox(contact), from, to);
        }

        /// <summary>
        /// Subscribes to the changes of the contact's calendar; the connector sets the subscription's timeout.
        /// </summary>
        public IEwsSubscription CreateSubscription(vCard contact, int timeout)
        {
            return CreateConnector().EstablishCalendarSubscription(GetMailbox(contact));
        }

        public void Unsubscribe(vCard contact, IEwsSubscription subscription)
        {
            CreateConnector().CancelCalendarSubscription(subscription);
        }

        public IExchange2010CalendarChangesCollector Create()
        {
            return new Exchange2010CalendarChangesCollector(CreateConnector());
        }

        private static string GetMailbox(vCard contact)
        {
            return contact.Emails.Item(0).EmailAddress;
        }

        /// <summary>
        /// A connector with a binding of its own: the binding factory impersonates on the binding it holds,
        /// and one provider is called from several threads.
        /// </summary>
        private IEwsConnector CreateConnector()
        {
            var binding = new ExchangeServiceBinding
            {
                Url = exchangeSettings._alternativeURI.EndsWith("/")
                    ? exchangeSettings._alternativeURI + "exchange.asmx"
                    : exchangeSettings._alternativeURI + "/exchange.asmx",
                Credentials = _credentials.Value
            };
            return new Ews2010Connector(new Exchange2010ServiceBindingFactory(binding, true));
        }

        private NetworkCredential CreateCredentials()
        {
            // accept only certs that validate
            ServicePointManager.ServerCertificateValidationCallback =
                delegate (object obj, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors) { return errors == SslPolicyErrors.None; };

            // Integrated logins use the process's own identity, so the user name and password are
            // ignored and Active Directory is never asked.
            if (_authentication == AuthenticationMethod.Integrated)
            {
                return CredentialCache.DefaultNetworkCredentials;
            }

            // a user name with a backslash is domain\user, else the domain is the default SMTP domain
            string[] splitName = _userName.Split(new[] { @"\" }, StringSplitOptions.RemoveEmptyEntries);
            string username = splitName.Length > 1 ? splitName[1] : _userName;
            string domain;
            if (splitName.Length > 1)
            {
                domain = splitName[0];
            }
            else
            {
                // The layer is disposed as soon as the domain is read.
                using (ADLayer ad = CreateActiveDirectoryLayer())
                {
                    domain = ad.DefaultSMTPDomain.ToLower();
                }
            }

            // Only the user name and domain are logged, never the password.
            _logger.LogInfo($"Exchange url: {exchangeSettings._alternativeURI}, login username: {username}, Domain: {domain}", true);
            return new NetworkCredential(username, _password, domain);
        }
    }
}
