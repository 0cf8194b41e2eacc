/*
 * Tells whether a Token is an access token or a refresh token.
 */
namespace Zaldatec.Catalog.SyncService.CatalogConnectors.RestApi 
{
	internal enum TokenTypes
	{
		Access,
		Refresh
	}
}
