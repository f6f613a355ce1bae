/*
 * Declares DBM user operations over a connection. In this document, callers call ConnectAsync,
 * then query or remove users, and call Disconnect in a finally block even when connecting failed.
 */
using System.Collections.Generic;
using System.Security;
using System.Threading.Tasks;
using Garrodex.MaxDb.Vss.Commands.Db;

namespace Garrodex.MaxDb.Vss
{
    interface IDbmUserManager
    {
        Task ConnectAsync(string databaseName, string username, SecureString password);
        Task<IEnumerable<string>> GetUserRightsAsync(string username);

        Task CreateUserAsync(string username, SecureString password);
        Task UpdateUserAsync(string username, SecureString password = null, IEnumerable<string> serverRights = null);
        string GenerateMaxdbPassword();
        void Disconnect();
        Task RemoveUserAsync(string username);

        Task CheckDatabaseVersionAsync();
    }
}
