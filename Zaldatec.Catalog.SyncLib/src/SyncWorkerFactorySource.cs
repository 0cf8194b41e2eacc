/*
 * Picks the sync worker factory for a profile: the three Exchange-family provider types get an
 * Exchange2010SyncWorkerFactory, and any other type gets null.
 */
using Statics = Zaldatec.Catalog.Statics;
using Zaldatec.Catalog.SyncService.SyncWorkers;
using Zaldatec.Catalog.SyncService.SyncWorkers.Exchange;
using Zaldatec.Catalog.Settings;


namespace Zaldatec.Catalog.SyncLib
{
    class SyncWorkerFactorySource
    {
        public ISyncWorkerFactory Create(SyncSettings settings, Statics.ILogger logger)
        {

            if (settings._providerType == Provider.Exchange2010 || settings._providerType == Provider.Exchange365 || settings._providerType == Provider.AzureAd)
            {
                return new Exchange2010SyncWorkerFactory(settings, logger);
            }

            // WorkerFactory reads null as the cue to build a plain Worker instead.
            return null;
        }
    }
}
