/*
 * Contract for creating IDbAdminClient connections, either with an address and credentials or as a
 * root connection without them.
 */
using System.Security;
using Garrodex.MaxDb.Dbm;

internal interface IDbAdminClientFactory
{
    ValueTask<IDbAdminClient> CreateConnectionAsync(string address, string userName, SecureString password,
        CancellationToken cancellationToken);

    ValueTask<IDbAdminClient> CreateRootConnectionAsync(CancellationToken cancellationToken);
}
