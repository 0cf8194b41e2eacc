namespace Zaldatec.Catalog.Providers.Ews2010
{
    /// <summary>
    /// A calendar subscription made by an EWS connector; only the connector that made it reads it.
    /// </summary>
    public interface IEwsSubscription
    {
    }
}
