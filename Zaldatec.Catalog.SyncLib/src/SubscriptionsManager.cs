/*
 * Keeps a list of calendar subscriptions and works on it through a provider that the factory
 * builds from the settings on each public call. CreateSubscription asks the provider for a
 * calendar window and stores the first subscription it returns. Subscriptions polls every stored
 * entry and flags those whose data changed. RenewSubscriptionLifeTime renews each entry with a
 * pause between calls, and UnSubscribe cancels one entry or all of them. The subscription list is
 * the state these calls share, and nothing here removes entries from it, even after unsubscribing.
 */
using System;
using Zaldatec.Catalog.Settings;
using Zaldatec.Catalog.Providers;
using static Zaldatec.Catalog.Statics;
using System.Threading;

namespace Zaldatec.Catalog.SyncLib
{
	/// <summary>
	/// Subscriptions Manager
	/// </summary>
	public class SubscriptionsManager
	{
		/// <summary>
		/// Starts with an empty list, so nothing is polled, renewed or cancelled until
		/// CreateSubscription adds an entry.
		/// </summary>
		public SubscriptionsManager(SyncSettings settings, IProviderFactory providerFactory, ILogger logger)
			: this(settings,  providerFactory, logger, new URISubscriptions<SubscriptionUri>())
		{
		}

        public SubscriptionsManager(SyncSettings settings, IProviderFactory providerFactory, ILogger logger, URISubscriptions<SubscriptionUri> subscriptionList)
        {
            _settings = settings;
            _providerFactory = providerFactory;
            _logger = logger;
            this.subscriptionList = subscriptionList;
        }

		public void Subscriptions(IAuditing audit)
		{
			// Polls only for Exchange provider types that have at least one entry; an Exchange
			// setup with an empty list still gets the fallback audit line.
			if (_settings.IsExchangeProviderType() && subscriptionList.Counter > 0)
			{
				ProviderBase provider = _providerFactory.Create(_settings, audit);

				for (int i = 0; i < subscriptionList.Counter; i++)
				{
					string uri = subscriptionList[i].Uri;

					// The URI is passed by ref so the provider can hand back a different one for
					// this subscription.
					bool changed = provider.PollSubscriptions(subscriptionList[i].VC, ref uri, subscriptionList[i].SubscriptionId);

					// Only Exchange 2007 or above keeps the URI the poll returned; older types
					// keep the stored one.
					if (_settings.IsExchange2007orAboveProviderType())
					{
						subscriptionList[i].Uri = uri;
					}

					audit.WriteLine(String.Format("User: {0} - Data changed: {1}", subscriptionList[i].VC.FormattedName, changed));
					// Updated is only ever set to true here, so an entry stays flagged until other
					// code clears it.
					if (changed)
					{
						subscriptionList[i].Updated = true;
					}
				}
			}
			else
			{
				audit.WriteLine("No Exchange provider or no subscription list created yet.");
			}
		}

		public SubscriptionUri CreateSubscription(vCard vc)
		{
			ProviderBase provider = _providerFactory.Create(_settings, null);
			URISubscriptions<SubscriptionUri> uris = new URISubscriptions<SubscriptionUri>();
			// The window runs from one day before now to seven days after, and the provider fills
			// the local collection with whatever subscriptions it creates.
			provider.GetCalendar(vc, DateTime.Now.AddDays(-1), DateTime.Now.AddDays(7), uris, _settings._timerInterval);
			// Only the first returned subscription is stored and returned; any others are dropped,
			// and null comes back when there are none.
			if (uris.Counter > 0)
                subscriptionList.Add(uris[0]);

			return uris.Counter > 0 ? uris[0] : null;
		}

        public void RenewSubscriptionLifeTime(int delayInMs)
        {
            // The outer catch covers a failing factory; the inner one lets a failed renewal be
            // logged while the loop goes on with the next entry.
            try
            {
                _logger.LogDebug(string.Format("Renewing subscription lifetime. Each renewal will pause for {0} ms", delayInMs));
                ProviderBase provider = _providerFactory.Create(_settings, null);
                for (int i = 0; i < subscriptionList.Counter; i++)
                {
                    try
                    {
                        provider.RenewSubscription(subscriptionList[i].Uri, subscriptionList[i].SubscriptionId);
                        // The pause follows only a successful renewal, so failed entries are
                        // retried without delay.
                        Thread.Sleep(delayInMs);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(string.Format("Error occured while renewing subscription for {0}, error: {1}. Continuing on next in subscriptionList", subscriptionList[i].Uri, ex.ToString()));
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(String.Format("Error occured in RenewSubscriptionLifeTime: {0}", ex.ToString()));
            }
        }

        public void UnSubscribe(SubscriptionUri subscription)
        {
            var provider = _providerFactory.Create(_settings, null);
            UnSubscribe(subscription, provider);
        }

        public void UnSubscribe()
        {
            var provider = _providerFactory.Create(_settings, null);
            
            // There is no catch here, so the first failing cancellation stops the loop and leaves
            // later entries subscribed.
            for (int i = 0; i < subscriptionList.Counter; i++)
            {
                UnSubscribe(subscriptionList[i], provider);
            }
        }

        private void UnSubscribe(SubscriptionUri subscription, ProviderBase provider)
        {
            provider.UnSubscribe(subscription.VC, subscription.Uri, subscription.SubscriptionId);
        }

        private SyncSettings _settings;
        private IProviderFactory _providerFactory;
        private ILogger _logger;
        private URISubscriptions<SubscriptionUri> subscriptionList;
    }
}
