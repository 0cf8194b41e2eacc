/*
 * Base exception for sync failures; the connector and data source sync exceptions derive from it.
 */
using System;

namespace Zaldatec.Catalog.SyncService.SyncWorkers
{
    public class SyncException : Exception
    {
        public SyncException(string message)
            : base(message)
        {
        }

        public SyncException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
