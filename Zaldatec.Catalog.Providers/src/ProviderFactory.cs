/*
 * Creates the provider that matches the settings' provider type, loading the settings each
 * provider needs and passing the same auditing object to all of them. The Exchange variants and
 * AzureAd all receive the Exchange settings, while Domino and Groupwise each load their own.
 * Undefined throws; any other unlisted type returns null, which callers must check.
 */
using System;

namespace Zaldatec.Catalog.Providers {
    public class ProviderFactory : IProviderFactory {
        public ProviderFactory() {

        }

        public ProviderBase Create(Settings.SyncSettings settings, IAuditing audit) {
            switch (settings._providerType) {
                case Provider.Domino:
                    return new Domino(settings.LoadDominoSettings(), audit);
                case Provider.Exchange:
                    return new Exchange(settings.LoadExchangeSettings(), audit);
                case Provider.Exchange2007:
                    return new Exchange2007(settings.LoadExchangeSettings(), audit);
                case Provider.Exchange2010:
                    return new Exchange2010(settings.LoadExchangeSettings(), audit);
                case Provider.Exchange365:
                    return new Exchange365(settings.LoadExchangeSettings(), audit);
                case Provider.Groupwise:
                    return new Groupwise(settings.LoadGroupwiseSettings(), audit);
			case Provider.AzureAd:
				return new AzureAd(settings.LoadExchangeSettings(), audit);
                case Provider.Undefined:
                    throw new Exception("No provider selected!");
                default:
                    return null;
            }
        }


    }
}
