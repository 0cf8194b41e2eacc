using System.Collections.Generic;
using System.Threading.Tasks;
using Zaldatec.Catalog.Providers.Model;

namespace Zaldatec.Catalog.SyncService.SyncWorkers.Exchange.DataSources
{
    /// <summary>
    /// Reads Azure AD through the Graph API. It is declared here, in the namespace of the sync workers that
    /// use it, because its implementation GraphService is in this assembly, which the sync workers reference.
    /// </summary>
    public interface IGraphService
    {
        /// <summary>
        /// Returns the users read from Azure AD, each as an AzureAdContact.
        /// </summary>
        Task<IEnumerable<AzureAdContact>> GetAllContactsAsync();
    }
}
