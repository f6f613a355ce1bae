/*
 * Opens unauthenticated DBM sessions to a named database on a host; the async overloads are marked
 * obsolete in favour of OpenSession.
 */
using System.Threading;
using System.Threading.Tasks;

namespace LORSAVIA.MaxDb.Dbm
{
    public interface IDbmClient
	{
        [System.Obsolete("Async methods will be removed, use OpenSession")]
        Task<IDbmSession> OpenSessionAsync(string hostname, string databaseName, CancellationToken cancellationToken);
        [System.Obsolete("Async methods will be removed, use OpenSession")]
        Task<IDbmSession> OpenSessionAsync(string hostname, string databaseName);
		IDbmSession OpenSession(string hostname, string databaseName);
	}
}
