/*
 * Creates an authenticated DBM session provider for one database from a dba name and password.
 */
namespace LORSAVIA.MaxDb.Vss
{
    using System.Security;
    using Dbm;
    using Dbm.Configuration;

    interface IDbmSessionProviderFactory
    {
        IAuthenticatedDbmSessionProvider CreateDbmSessionProvider(string dbname, string username, SecureString password);
    }
}
