/*
 * SyncException for catalog connector failures, with or without an inner exception; catching
 * SyncException also catches it.
 */
using System;

namespace Zaldatec.Catalog.SyncService.SyncWorkers.CatalogConnectors
{
    public class CatalogConnectorSyncException : SyncException
    {
        public CatalogConnectorSyncException(string message)
            : base(message)
        {
        }

        public CatalogConnectorSyncException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
