/*
 * SyncException for data source failures, optionally wrapping the cause; catching SyncException
 * also catches it.
 */
using System;

namespace Zaldatec.Catalog.SyncService.SyncWorkers.DataSources
{
    public class DataSourceSyncException : SyncException
    {
        public DataSourceSyncException(string message)
            : base(message)
        {
        }

        public DataSourceSyncException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
