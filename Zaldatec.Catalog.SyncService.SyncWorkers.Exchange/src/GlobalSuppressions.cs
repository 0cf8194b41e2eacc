using System.Diagnostics.CodeAnalysis;

[assembly: SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Очередной observer_>", Scope = "type", Target = "~T:Zaldatec.Catalog.SyncService.SyncWorkers.CatalogConnectors.GenericCatalogConnector`2.CalendarItemConverter")]
