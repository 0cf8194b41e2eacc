namespace Zaldatec.Catalog.SyncService.SyncWorkers.DataSources
{
    /// <summary>
    /// Indicates an object which can convert an object of type <typeparamref name="TSourceCalendarItemType"/> to an object of type
    /// <typeparamref name="TTargetCalendarItemType"/>.
    /// </summary>
    public interface ICalendarItemConverter<TSourceCalendarItemType, TTargetCalendarItemType>
    {
        /// <summary>
        /// Each call maps exactly one source calendar item to one target item.
        /// </summary>
        TTargetCalendarItemType Convert(TSourceCalendarItemType source);
    }
}
