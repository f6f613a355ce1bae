/*
 * Creates database admin clients through SocketDbAdminClientFactory and returns each one only
 * after its setup steps succeed. CreateConnectionAsync connects and then logs on with the given
 * user name and password. CreateRootConnectionAsync only connects, passing string.Empty where the
 * other method passes the address. If any step throws, the client is disposed and the exception is
 * rethrown.
 */
using System.Security;
using Garrodex.MaxDb.Dbm;

internal sealed class DbAdminClientFactory : IDbAdminClientFactory
{
    public async ValueTask<IDbAdminClient> CreateConnectionAsync(string address, string userName,
        SecureString password, CancellationToken cancellationToken)
    {
        var client = SocketDbAdminClientFactory.CreateDbConnection(LookupStrings.Get(-574870716), address);
        try
        {
            await client.ConnectAsync(cancellationToken).ConfigureAwait(false);
            // Logon runs only after ConnectAsync completes, and a failure in either step lands in
            // the catch below.
            await client.LogonAsync(userName, password, cancellationToken).ConfigureAwait(false);
        }
        catch
        {
            // The caller never receives a client that failed, so it is released here.
            await client.DisposeAsync();
            throw;
        }
        return client;
    }

    public async ValueTask<IDbAdminClient> CreateRootConnectionAsync(CancellationToken cancellationToken)
    {
        var client = SocketDbAdminClientFactory.CreateDbRootConnection(LookupStrings.Get(-574870716), string.Empty);
        try
        {
            await client.ConnectAsync(cancellationToken).ConfigureAwait(false);
        }
        catch
        {
            await client.DisposeAsync();
            throw;
        }
        return client;
    }
}
