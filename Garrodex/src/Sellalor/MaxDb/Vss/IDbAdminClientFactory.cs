/*
 * Opens MaxDB admin client connections, either to a named database with dba credentials or as a
 * root connection.
 */
using System.Security;
using System.Threading.Tasks;
using Sellalor.MaxDb.Dbm;

namespace Sellalor.MaxDb.Vss
{
    internal interface IDbAdminClientFactory
    {
        Task<IDbAdminClient> CreateDbConnectionAsync(string dbname, string username, SecureString password);

        Task<IDbAdminClient> CreateDbRootConnectionAsync();
    }
}
