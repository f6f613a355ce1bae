/*
 * Finds the MaxDB databases on the local machine and returns them asynchronously as DatabaseInfo
 * records.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Sellalor.MaxDb.Vss
{
    internal interface ILocalDatabaseLocator
    {
        Task<IEnumerable<DatabaseInfo>> GetLocalDatabasesAsync();
    }
}
