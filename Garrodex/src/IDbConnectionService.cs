/*
 * Contract for a database session. It connects with an address and credentials, logs on either
 * plainly or with a list of roles, and disconnects. Every call is asynchronous and takes a
 * cancellation token.
 */
using System.Security;

internal interface IDbConnectionService
{
    ValueTask ConnectAsync(string address, string userName, SecureString password,
        CancellationToken cancellationToken);

    ValueTask LogonAsync(string userName, SecureString password, CancellationToken cancellationToken);

    ValueTask LogonWithRolesAsync(string userName, SecureString password, IEnumerable<string> roles,
        CancellationToken cancellationToken);

    ValueTask DisconnectAsync(CancellationToken cancellationToken);
}
