/*
 * Builds the vCard and Exchange catalog connector that talks to the REST calendar service. Create
 * loads the sync settings and requires an AD field for the external contact ID. It then derives
 * the REST connector settings and wires the REST connector to a contact converter and to a
 * calendar converter that reads that AD field from each contact. With verboseInfo set, creation is
 * logged and the result is wrapped in InformativeCatalogConnector.
 */
using System;
using System.Linq;
using Zaldatec.Catalog.Providers.Exchange2010WebServices;
using Zaldatec.Catalog.Settings;
using Zaldatec.Catalog.SyncService.CatalogConnectors;
using Zaldatec.Catalog.SyncService.CatalogConnectors.RestApi;
using ILogger = Zaldatec.Catalog.Statics.ILogger;

namespace Zaldatec.Catalog.SyncService.SyncWorkers.CatalogConnectors
{
    internal class RestApiCatalogConnectorFactory : ICatalogConnectorFactory
    {
        private readonly SyncSettings settings;
        private readonly IRestApiConnectorFactory restApiConnectorFactory;
        private readonly ILogger logger;
        private readonly bool verboseInfo;

        public RestApiCatalogConnectorFactory(SyncSettings settings, IRestApiConnectorFactory restApiConnectorFactory, ILogger logger, bool verboseInfo)
        {
            // The logger may be null only when verboseInfo is false; Create uses it without a null
            // check in its verbose branches and relies on this rule.
            if (verboseInfo && logger == null) throw new ArgumentNullException("logger");

            this.settings = settings;
            this.restApiConnectorFactory = restApiConnectorFactory;
            this.verboseInfo = verboseInfo;
            this.logger = logger;
        }

        /// <summary>
        /// Same as the main constructor, but with a default RestApiConnectorFactory.
        /// </summary>
        public RestApiCatalogConnectorFactory(SyncSettings settings, ILogger logger, bool verboseInfo) : this(settings, new RestApiConnectorFactory(), logger, verboseInfo)
        {
        }

        public ICatalogConnector<vCard, CalendarItemType> Create()
        {
            settings.Load();
            var exchangeSettings = settings.LoadExchangeSettings();
            logger?.LogDebug("External Contact ID field: " + exchangeSettings.ExternalContactIdAdField + ";");
            // An empty mapping would leave no key for deriving ContactId, so creation fails here
            // rather than on each calendar item.
            if (string.IsNullOrEmpty(exchangeSettings.ExternalContactIdAdField)) throw new CatalogConnectorSyncException("Missing required AD mapping for External Contact ID field");

            // MaximumBatchSizeInBytes works out to 50 * 1024 * 1024 = 52,428,800 bytes, and each
            // field mapping becomes a (Value, IsConstant) pair in mapping order.
            var restApiConnectorSettings = new RestApiConnectorSettings
            {
                ApiUrl = settings.CalendarServiceUrl,
                CustomerKey = settings.CustomerKey,
                Username = settings._webserviceusername,
                Password = settings._webservicepassword,
                AuthUrl = settings.AuthServiceUrl,
                ProfileFileName = settings.ProfileFileName,
                MaximumBatchSizeInBytes = 50 * 1024 * 1024,

                ContactFields = exchangeSettings.ContactFieldsMapping
                    .Select(m => new Tuple<string, bool>(m.Value, m.IsConstant))
                    .ToArray()
            };
            if (verboseInfo) logger.LogInfo("Creating RestApiConnector (url: " + restApiConnectorSettings.ApiUrl + "; username: " + restApiConnectorSettings.CustomerKey + "\\" + restApiConnectorSettings.Username + ";)", true);
            var restApiConnector = restApiConnectorFactory.Create(restApiConnectorSettings);
            var contactConverter = new VCardToRestApiContactConverter();
            // Finds the contact's own spelling of a key, ignoring case; exactly one key must
            // match, otherwise Single throws, for example when both "Mail" and "mail" are present
            // or when neither is.
            Func<vCard, string, string> getFieldKey = (c, key) => c.Values.Keys.Single(x => String.Compare(x, key, StringComparison.OrdinalIgnoreCase) == 0);
            // The lookup runs for each converted calendar item; the matched value is cast to
            // string, so a non-string value throws and the converter wraps that exception.
            var calendarItemConverter = new CalendarItemTypeToRestApiCalendarItemConverter(
                c => (string)c.Values[getFieldKey(c, exchangeSettings.ExternalContactIdAdField)]);

            ICatalogConnector<vCard, CalendarItemType> connector =
                new GenericCatalogConnector<SyncService.CatalogConnectors.RestApi.ContactData, CalendarData>(
                    restApiConnector,
                    contactConverter,
                    calendarItemConverter);

            // The wrapper identifies each contact by its UniqueIdentifier.
            if (verboseInfo)
                connector = new InformativeCatalogConnector<vCard, CalendarItemType>(connector, logger,
                    c => c.UniqueIdentifier);

            return connector;
        }
    }
}
