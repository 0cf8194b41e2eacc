/*
 * Supplies the contacts to sync as a single sequence.
 */
using System.Collections.Generic;

namespace Zaldatec.Catalog.SyncService.SyncWorkers.DataSources
{
    public interface IContactSource<TContactType>
    {
        IEnumerable<TContactType> GetAllContacts();
    }
}
