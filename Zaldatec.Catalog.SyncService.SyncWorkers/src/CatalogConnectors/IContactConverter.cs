namespace Zaldatec.Catalog.SyncService.SyncWorkers.CatalogConnectors
{
    /// <summary>
    /// Indicates an object which can convert a contact of type <typeparamref name="TSourceContactType"/> to a contact of type
    /// <typeparamref name="TTargetContactType"/>.
    /// </summary>
    public interface IContactConverter<TSourceContactType, TTargetContactType>
    {
        /// <summary>
        /// Each call maps exactly one source contact to one target contact.
        /// </summary>
        TTargetContactType Convert(TSourceContactType contact);
    }
}
