/*
 * Manages MaxDB dbm users within one session. ConnectCommandHandler connects first, reads and
 * changes user rights, and calls Disconnect in a finally block.
 */
using System.Collections.Generic;
using System.Security;
using System.Threading.Tasks;

namespace Sellalor.MaxDb.Vss
{
    internal interface IDbmUserManager
    {
        Task ConnectAsync(string databaseName, string username, SecureString password);
        Task<IEnumerable<string>> GetUserRightsAsync(string username);

        Task CreateUserAsync(string username, SecureString password);

        Task UpdateUserAsync(string username, SecureString password = null, IEnumerable<string> serverRights = null);
        /// <summary>
        /// ConnectCommandHandler copies the generated characters into a SecureString for the writer
        /// user.
        /// </summary>
        string GenerateMaxdbPassword();
        void Disconnect();
        Task RemoveUserAsync(string username);
        Task CheckDatabaseVersionAsync();
    }
}
