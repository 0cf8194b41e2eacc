/*
 * Generic one-way conversion from a source type to a target type.
 */
namespace Zaldatec.Catalog.SyncService
{
    public interface IConverter<TSourceType, TTargetType>
    {
        TTargetType Convert(TSourceType source);
    }
}
