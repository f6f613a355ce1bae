/*
 * Abstracts asynchronously opening a database admin session, which can be cancelled by token.
 */
using System.Threading;
using System.Threading.Tasks;
using Garrodex.MaxDb.Dbm.Sessions;

internal interface IAdminSessionProvider
{
    Task<IDbAdminSession> OpenAdminSessionAsync(CancellationToken cancellationToken);
}
