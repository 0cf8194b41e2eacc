namespace Zaldatec.Catalog.SyncService.SyncWorkers.CatalogConnectors
{
    /// <summary>
    /// Indicates an object which can convert an object of type <typeparamref name="TContactType"/> and
    /// an object of type <typeparamref name="TSourceCalendarItemType"/> to an object of type 
    /// <typeparamref name="TTargetCalendarItemType"/>.
    /// </summary>
    internal interface ICalendarItemConverter<TContactType, TSourceCalendarItemType, TTargetCalendarItemType>
    {
        /// <summary>
        /// Converts the specified calendar <paramref name="source"/> of type <typeparamref name="TSourceCalendarItemType"/> to an object
        /// of type <typeparamref name="TTargetCalendarItemType"/>.
        /// </summary>
        TTargetCalendarItemType Convert(TContactType contact, TSourceCalendarItemType source);
    }
}
