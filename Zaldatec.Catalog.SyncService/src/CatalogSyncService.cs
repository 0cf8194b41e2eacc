using System.ServiceProcess;
using Zaldatec.Catalog.SyncLib;

namespace Zaldatec.Catalog.SyncService
{
    /// <summary>
    /// The Windows service "Evrenix CS": runs a worker per profile of profiles.config while it runs.
    /// </summary>
    public class CatalogSyncService : ServiceBase
    {
        private readonly WorkerManager _workerManager = new WorkerManager();

        public CatalogSyncService()
        {
            ServiceName = "Evrenix CS";
        }

        /// <summary>
        /// The service start completes only when WorkerManager.Start returns.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            _workerManager.Start();
        }

        protected override void OnStop()
        {
            _workerManager.Stop();
        }

        public static void Main()
        {
            // Logging is configured from the application config before Run, so the service and its
            // workers can log from OnStart onward.
            log4net.Config.XmlConfigurator.Configure();
            Run(new CatalogSyncService());
        }
    }
}
