/*
 * Wraps one profile and reads its service section into fields and properties when Load is called.
 * Until then every setting keeps its type default, so callers must call Load first, and again to
 * pick up edits. Each Load...Settings call builds a fresh provider settings object from the same
 * profile. The query methods combine the loaded provider type and flags, or schedule the next full
 * sync from ContactSyncTime.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Zaldatec.Catalog.Config;

namespace Zaldatec.Catalog.Settings
{
    /// <summary>
    /// The settings of one profile's sync: the service section, and through Load...Settings the provider's section.
    /// </summary>
    public class SyncSettings : BaseSyncSettings
    {
        private readonly Profile _profile;
        /// <summary>
        /// Private and read only by IsExchangeWithSubscription and IsTrackingChanges.
        /// </summary>
        private bool _enableSubscription;
        /// <summary>
        /// Raw text of ExcludedNames, which GetExcludedNames splits when asked.
        /// </summary>
        private string _excludedNames = "";

        public Provider _providerType;
        public int _timerInterval;
        public int _timerCatalogDataInterval;
        public int _calendarDelay;
        public int _userBatch;
        public bool _batchEnabled;
        public string _webserviceusername;
        public string _webservicepassword;
        public bool _excludeFreeItems;
        public bool _excludeTentativeItems;
        public bool _summaryReplaceEnabled;
        public string _summaryReplaceText;
        public bool _descriptionReplaceEnabled;
        public string _descriptionReplaceText;
        public bool _locationReplaceEnabled;
        public string _locationReplaceText;

        public SyncSettings(Profile profile)
        {
            _profile = profile;
        }

        #region Properties
        public string CalendarServiceUrl { get; private set; }
        public string AuthServiceUrl { get; private set; }
        public string CustomerKey { get; private set; }
        public bool VerboseLogging { get; private set; }

        /// <summary>
        /// Gets the time of day of the daily full sync, on 2000-01-01.
        /// </summary>
        public DateTime ContactSyncTime { get; private set; }

        /// <summary>
        /// Gets the profile's file, which tells this profile from the others.
        /// </summary>
        public string ProfileFileName
        {
            get { return _profile.Name; }
        }
        #endregion

        /// <summary>
        /// Reads the service section again (cheap when the profile caches its file).
        /// </summary>
        public void Load()
        {
            LoadBaseSettings(_profile);
            // Parsed ignoring case; a missing or unknown entry gives Provider.Undefined, for which
            // every provider-type query returns false.
            _providerType = GetEnum(_profile, ServiceSection, "Provider", Provider.Undefined);
            // Defaults are in milliseconds: 300000 is five minutes and 86400000 is one day.
            _timerInterval = _profile.GetValue(ServiceSection, "TimerInterval", 300000);
            _timerCatalogDataInterval = _profile.GetValue(ServiceSection, "CatalogDataInterval", 86400000);
            _calendarDelay = _profile.GetValue(ServiceSection, "CalendarDelay", 0);
            // Clamped to at least 1, so a zero or negative entry still gives batches of one user.
            _userBatch = Math.Max(1, _profile.GetValue(ServiceSection, "UserBatch", 100));
            _batchEnabled = _profile.GetValue(ServiceSection, "BatchEnabled", false);
            _enableSubscription = _profile.GetValue(ServiceSection, "EnableSubscription", false);
            VerboseLogging = _profile.GetValue(ServiceSection, "VerboseLogging", false);
            _excludedNames = _profile.GetValue(ServiceSection, "ExcludedNames", "");
            _excludeFreeItems = _profile.GetValue(ServiceSection, "ExcludeFreeItems", false);
            _excludeTentativeItems = _profile.GetValue(ServiceSection, "ExcludeTentativeItems", false);
            _summaryReplaceEnabled = _profile.GetValue(ServiceSection, "SummaryReplaceEnabled", false);
            _summaryReplaceText = _profile.GetValue(ServiceSection, "SummaryReplaceText", "");
            _descriptionReplaceEnabled = _profile.GetValue(ServiceSection, "DescriptionReplaceEnabled", false);
            _descriptionReplaceText = _profile.GetValue(ServiceSection, "DescriptionReplaceText", "");
            _locationReplaceEnabled = _profile.GetValue(ServiceSection, "LocationReplaceEnabled", false);
            _locationReplaceText = _profile.GetValue(ServiceSection, "LocationReplaceText", "");
            CalendarServiceUrl = _profile.GetValue(ServiceSection, "CalendarServiceUrl", "");
            AuthServiceUrl = _profile.GetValue(ServiceSection, "AuthServiceUrl", "");
            CustomerKey = _profile.GetValue(ServiceSection, "CustomerKey", "");
            _webserviceusername = _profile.GetValue(ServiceSection, "WebServiceUserName", "");
            _webservicepassword = _profile.GetValue(ServiceSection, "WebServicePassword", "");

            TimeSpan contactSyncTime;
            // Parsed as a time span in the invariant culture, so "02:30" gives 2 h 30 min; an
            // empty or unparsable entry falls back to two in the morning.
            if (!TimeSpan.TryParse(_profile.GetValue(ServiceSection, "ContactSyncTime", ""), CultureInfo.InvariantCulture, out contactSyncTime))
            {
                contactSyncTime = new TimeSpan(2, 0, 0);
            }
            // GetCatalogScheduledTime reads only the TimeOfDay. An entry of a day or more wraps,
            // so 1.03:00 gives 03:00.
            ContactSyncTime = new DateTime(2000, 1, 1).Add(contactSyncTime);
        }

        #region Provider settings
        public ExchangeSyncSettings LoadExchangeSettings()
        {
            return new ExchangeSyncSettings(_profile);
        }

        public DominoSyncSettings LoadDominoSettings()
        {
            return new DominoSyncSettings(_profile);
        }

        public GroupwiseSyncSettings LoadGroupwiseSettings()
        {
            return new GroupwiseSyncSettings(_profile);
        }
        #endregion

        #region Queries
        public bool IsExchangeProviderType()
        {
            // True for Provider.Exchange or for any type IsExchange2007orAboveProviderType
            // accepts, which includes AzureAd.
            return _providerType == Provider.Exchange || IsExchange2007orAboveProviderType();
        }

        public bool IsExchange2007orAboveProviderType()
        {
            return _providerType == Provider.Exchange2007 || _providerType == Provider.Exchange2010
                || _providerType == Provider.Exchange365 || _providerType == Provider.AzureAd;
        }

        /// <summary>
        /// Gets whether calendars are followed through subscriptions ("EnableSubscription") on an Exchange provider.
        /// </summary>
        public bool IsExchangeWithSubscription()
        {
            // Needs both the flag and an Exchange-type provider; the flag alone with any other
            // provider gives false.
            return _enableSubscription && IsExchangeProviderType();
        }

        /// <summary>
        /// Gets whether only changed calendars are sent between the daily full syncs: subscriptions on Exchange,
        /// busy time on Domino.
        /// </summary>
        public bool IsTrackingChanges()
        {
            // Like IsExchangeWithSubscription, but Provider.Domino counts as well.
            return _enableSubscription && (IsExchangeProviderType() || _providerType == Provider.Domino);
        }

        public bool HasMandatoryWebServiceDataFilled()
        {
            // All five values must be non-blank according to Statics.IsBlank; a single blank value
            // makes the check false.
            return new[] { CalendarServiceUrl, AuthServiceUrl, CustomerKey, _webserviceusername, _webservicepassword }
                .All(value => !Statics.IsBlank(value));
        }

        /// <summary>
        /// Gets the milliseconds until the next full sync, at ContactSyncTime.
        /// </summary>
        public int GetCatalogScheduledTime()
        {
            DateTime now = DateTime.Now;
            // Today's date plus the configured time of day. If that moment is now or already past,
            // the run moves to tomorrow, so the result is always positive and at most one day,
            // which fits in an int. Example: now 14:00 and time 02:00 give tomorrow 02:00, which
            // is 43200000 ms.
            DateTime next = now.Date.Add(ContactSyncTime.TimeOfDay);
            if (next <= now)
            {
                next = next.AddDays(1);
            }
            return (int)(next - now).TotalMilliseconds;
        }

        /// <summary>
        /// Gets the unique identifiers of the contacts not to send ("ExcludedNames": separated by ';' or new lines).
        /// </summary>
        public List<string> GetExcludedNames()
        {
            // Split on each call from the text read by Load, so the list reflects the last Load.
            return SplitList(_excludedNames).ToList();
        }
        #endregion
    }
}
