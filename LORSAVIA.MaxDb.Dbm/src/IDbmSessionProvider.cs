/*
 * Hands out DBM sessions for one host and database. GetSession may return an already authenticated
 * session, so AuthenticatedDbmSessionManager checks IsAuthenticated, while it logs on to a
 * CreateSession result unconditionally.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace LORSAVIA.MaxDb.Dbm
{
    public interface IDbmSessionProvider : IDisposable
    {
        IDbmSession GetSession();
        [Obsolete("Async methods will be removed, use GetSession")]
        Task<IDbmSession> GetSessionAsync();
        [Obsolete("Async methods will be removed, use GetSession")]
        Task<IDbmSession> GetSessionAsync(CancellationToken cancellationToken);

        IDbmSession CreateSession();
        [Obsolete("Async methods will be removed, use CreateSession")]
        Task<IDbmSession> CreateSessionAsync();
        [Obsolete("Async methods will be removed, use CreateSession")]
        Task<IDbmSession> CreateSessionAsync(CancellationToken cancellationToken);

        string Hostname { get; }
        string DatabaseName { get; }
    }
}
