/*
 * Hands out DBM sessions for one fixed host and database, either as a single cached session that
 * is replaced when it drops or as fresh sessions that the caller owns. GetSession and
 * GetSessionAsync share the _reusedSession field: the first call opens and caches a
 * ReusedDbmSession, and later calls check its connection and replace it if it is dead.
 * CreateSession and CreateSessionAsync bypass the cache. Dispose disposes the cached session's
 * inner session and clears the field, so a later GetSession opens a new one.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace LORSAVIA.MaxDb.Dbm
{
    public class DbmSessionManager : IDbmSessionProvider, IDisposable
    {
        private readonly IDbmClient _dbmClient;

        public DbmSessionManager(IDbmClient dbmClient, string hostname, string databaseName)
        {
            if (hostname == null)
                throw new ArgumentNullException(nameof(hostname));
            if (databaseName == null)
                throw new ArgumentNullException(nameof(databaseName));

            _dbmClient = dbmClient;
            Hostname = hostname;
            DatabaseName = databaseName;
        }

        public string Hostname { get; }
        public string DatabaseName { get; }

        public IDbmSession GetSession()
        {
            // A just-opened session skips the connection check, so the first call makes one open
            // request and no probe. From the second call on, each call checks IsConnected before
            // returning.
            var isNewSession = false;
            if (_reusedSession == null)
            {
                _reusedSession = CreateReusedSession();
                isNewSession = true;
            }

            // A dropped session is closed and its inner session disposed before a replacement is
            // opened, so the stale connection is not left behind.
            if (!isNewSession && !_reusedSession.IsConnected)
            {
                _reusedSession.Close();
                _reusedSession.InnerDbmSession?.Dispose();

                _reusedSession = CreateReusedSession();
            }

            return _reusedSession;
        }

        public Task<IDbmSession> GetSessionAsync()
        {
            return GetSessionAsync(CancellationToken.None);
        }

        public async Task<IDbmSession> GetSessionAsync(CancellationToken cancellationToken)
        {
            var isNewSession = false;
            if (_reusedSession == null)
            {
                _reusedSession = new ReusedDbmSession(await _dbmClient.OpenSessionAsync(Hostname,
                    DatabaseName, cancellationToken));
                isNewSession = true;
            }

            // A fresh session is returned without a probe. Otherwise the awaited probe decides
            // whether to keep the cached session or close it and open a new one.
            if (isNewSession || await _reusedSession.IsConnectedAsync(cancellationToken))
                return _reusedSession;

            _reusedSession.Close();

            _reusedSession = new ReusedDbmSession(await _dbmClient.OpenSessionAsync(Hostname,
                DatabaseName, cancellationToken));
            return _reusedSession;
        }

        /// <summary>
        /// Sessions from here are neither cached nor tracked, so the caller must close or dispose
        /// them; disposing the manager does not touch them.
        /// </summary>
        public IDbmSession CreateSession()
        {
            return _dbmClient.OpenSession(Hostname, DatabaseName);
        }

        public Task<IDbmSession> CreateSessionAsync()
        {
            return CreateSessionAsync(CancellationToken.None);
        }

        public Task<IDbmSession> CreateSessionAsync(CancellationToken cancellationToken)
        {
            return _dbmClient.OpenSessionAsync(Hostname, DatabaseName, cancellationToken);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing == false)
                return;

            if (_reusedSession == null)
                return;

            // Exceptions from disposing are swallowed so that the field is still cleared
            // afterwards.
            try
            {
                _reusedSession?.InnerDbmSession?.Dispose();
            }
            catch
            {
                // ignored
            }

            _reusedSession = null;
        }

        #region IDisposable implementation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Useful methods

        private ReusedDbmSession _reusedSession;

        private ReusedDbmSession CreateReusedSession()
        {
            return new ReusedDbmSession(_dbmClient.OpenSession(Hostname, DatabaseName));
        }

        #endregion Useful methods
    }
}
