using System.Diagnostics.CodeAnalysis;

[assembly: SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>", Scope = "type", Target = "~T:Zaldatec.Catalog.SyncService.SyncWorkers.CatalogConnectors.GenericCatalogConnector`2.CalendarItemConverter")]
