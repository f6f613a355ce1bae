/*
 * Declares an asynchronous lookup that returns DatabaseInfo entries for local databases.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Garrodex.MaxDb.Vss
{
    interface ILocalDatabaseLocator
    {

        Task<IEnumerable<DatabaseInfo>> GetLocalDatabasesAsync();
    }
}
