/*
 * Wraps a session provider so that each session it hands out is logged on with one stored username
 * and password. Sessions pass from the inner provider through a logon step to the caller, and
 * Hostname and DatabaseName are read straight from that provider. The Get methods log on only when
 * the returned session is not yet authenticated, while the Create methods always log on to the new
 * session. Disposing the manager disposes the inner provider and drops the reference to it.
 */
using System.Threading;
using System.Threading.Tasks;

namespace LORSAVIA.MaxDb.Dbm
{
    public class AuthenticatedDbmSessionManager : IAuthenticatedDbmSessionProvider
	{
		private IDbmSessionProvider _sessionProvider;
		private readonly string _username;
		private readonly System.Security.SecureString _password;

        /// <summary>
        /// Uses a new JavaDbmClient, whose constructor throws JavaBridgeException unless
        /// JavaDbmBridge.Setup has already succeeded.
        /// </summary>
        public AuthenticatedDbmSessionManager(string hostname, string databaseName, string username, System.Security.SecureString password)
			: this(new JavaDbmClient(), hostname, databaseName, username, password)
		{
		}

		public AuthenticatedDbmSessionManager(IDbmClient dbmClient, string hostname, string databaseName, string username, System.Security.SecureString password)
		{
			// The manager owns this provider and disposes it in Dispose.
			_sessionProvider = new DbmSessionManager(dbmClient, hostname, databaseName);
			_username = username;
			_password = password;
		}

		public AuthenticatedDbmSessionManager(IDbmSessionProvider sessionProvider, string username, System.Security.SecureString password)
		{
			_sessionProvider = sessionProvider;
			_username = username;
			_password = password;
		}

		public IDbmSession GetSession()
		{
			var internalSession = _sessionProvider.GetSession();

			// A session from GetSession may already be logged on, so Logon runs only when
			// IsAuthenticated is false.
			if (!internalSession.IsAuthenticated)
				internalSession.Logon(_username, _password);

			return internalSession;
		}

	    public Task<IDbmSession> GetSessionAsync()
	    {
	        return GetSessionAsync(CancellationToken.None);
	    }

	    public async Task<IDbmSession> GetSessionAsync(CancellationToken cancellationToken)
	    {
            var session = await _sessionProvider.GetSessionAsync(cancellationToken);
	        if (!session.IsAuthenticated)
	            await session.LogonAsync(_username, _password, cancellationToken);

            return session;
	    }

	    public IDbmSession CreateSession()
		{
			var session = _sessionProvider.CreateSession();
			// A created session is new, so logon happens unconditionally.
			session.Logon(_username, _password);

			return session;
		}

	    public Task<IDbmSession> CreateSessionAsync()
	    {
	        return CreateSessionAsync(CancellationToken.None);
	    }

	    public async Task<IDbmSession> CreateSessionAsync(CancellationToken cancellationToken)
	    {
	        var session = await _sessionProvider.CreateSessionAsync(cancellationToken);
            await session.LogonAsync(_username, _password, cancellationToken);

            return session;
	    }

	    public string Hostname
	    {
	        get
	        {
	            return _sessionProvider.Hostname;
	        }
	    }

	    public string DatabaseName
	    {
	        get
	        {
	            return _sessionProvider.DatabaseName;
	        }
	    }

        #region IDisposable

	    public void Dispose()
	    {
	        // The null-conditional call turns a second Dispose into a no-op.
	        _sessionProvider?.Dispose();
            _sessionProvider = null;
	    }

	    #endregion
	}
}
