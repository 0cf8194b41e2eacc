/*
 * Kinds of appointment absence; only Unspecified, value zero, exists.
 */
namespace Zaldatec.Catalog.SyncService.CatalogConnectors.RestApi 
{
	internal enum CatalogAppointmentAbsence
	{
		Unspecified = 0
	}
}
