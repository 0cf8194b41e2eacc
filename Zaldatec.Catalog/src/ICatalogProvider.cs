/*
 * Source whose single method returns catalog items as a vCards collection.
 */
namespace Zaldatec.Catalog
{
    public interface ICatalogProvider
    {
        vCards GetAllCatalogItems();
    }
}
