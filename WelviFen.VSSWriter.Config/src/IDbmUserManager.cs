/*
 * DBM user operations used by the connect and disconnect handlers. They call Connect first and
 * Disconnect in finally; the password and rights of UpdateUser are optional.
 */
namespace LORSAVIA.MaxDb.Vss
{
    using System.Collections.Generic;
    using System.Security;
    using Dbm;

    internal interface IDbmUserManager
    {
        void Connect(string databaseName, string username, SecureString password);

        IEnumerable<string> GetUserRights(string username);

        void CreateUser(string username, SecureString password);

        void UpdateUser(string username, SecureString password = null, IEnumerable<string> serverRights = null);

        string GenerateMaxdbPassword();

        void Disconnect();

        void RemoveUser(string username);

        void CheckDatabaseVersion();
    }
}
