/*
 * Create builds a provider from sync settings and an auditing sink.
 */
namespace Zaldatec.Catalog.Providers
{
    public interface IProviderFactory
    {
        ProviderBase Create(Settings.SyncSettings settings, IAuditing audit);
    }
}
