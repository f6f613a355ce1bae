/*
 * Declares asynchronous creation of DB admin clients, either for a named database with credentials
 * or through the parameterless root method.
 */
using System.Security;
using System.Threading.Tasks;
using Garrodex.MaxDb.Dbm;

namespace Garrodex.MaxDb.Vss
{
    interface IDbAdminClientFactory
    {
        Task<IDbAdminClient> CreateDbConnectionAsync(string dbname, string username, SecureString password);

        Task<IDbAdminClient> CreateDbRootConnectionAsync();
    }
}
