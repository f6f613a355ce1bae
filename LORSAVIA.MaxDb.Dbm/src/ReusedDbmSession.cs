/*
 * Wraps a shared session so that callers can use and dispose it without closing the underlying
 * connection. Dispose does nothing. The synchronous SendCommand, Logon and Close run under one
 * lock per wrapper so they do not overlap on the inner session, while the async members and the
 * properties forward directly without that lock.
 */
using System.Threading;
using System.Threading.Tasks;

namespace LORSAVIA.MaxDb.Dbm
{
	internal class ReusedDbmSession : IDbmSession
	{
		public IDbmSession InnerDbmSession { get; private set; }

		private readonly object _usageLock = new object();

		public ReusedDbmSession(IDbmSession innerDbmSession)
		{
			InnerDbmSession = innerDbmSession;
		}

		#region IDisposable

		/// <summary>
		/// Leaves InnerDbmSession untouched; only an explicit Close reaches it.
		/// </summary>
		public void Dispose()
		{
		    // a reused session is not disposed.
		}

		#endregion

		#region IDbmSession

		public string SendCommand(string command)
		{
			// With this lock, two synchronous commands sent through this wrapper never run on the
			// inner session at the same time.
			lock(_usageLock)
				return InnerDbmSession.SendCommand(command);
		}

	    public Task<string> SendCommandAsync(string command)
	    {
	        return InnerDbmSession.SendCommandAsync(command);
	    }

	    public Task<string> SendCommandAsync(string command, CancellationToken cancellationToken)
	    {
	        return InnerDbmSession.SendCommandAsync(command, cancellationToken);
	    }

	    public void Logon(string username, System.Security.SecureString password)
		{
			lock(_usageLock)
				InnerDbmSession.Logon(username, password);
		}

		public Task LogonAsync(string username, System.Security.SecureString password)
		{
			return InnerDbmSession.LogonAsync(username, password);
		}

		public Task LogonAsync(string username, System.Security.SecureString password, CancellationToken cancellationToken)
		{
			return InnerDbmSession.LogonAsync(username, password, cancellationToken);
		}

		public void Close()
		{
			lock(_usageLock)
				InnerDbmSession.Close();
		}

		public bool IsAuthenticated
		{
			get { return InnerDbmSession.IsAuthenticated; }
		}

		public bool IsConnected
		{
			get { return InnerDbmSession.IsConnected; }
		}

		public Task<bool> IsConnectedAsync()
		{
			return InnerDbmSession.IsConnectedAsync();
		}

		public Task<bool> IsConnectedAsync(CancellationToken cancellationToken)
		{
			return InnerDbmSession.IsConnectedAsync(cancellationToken);
		}

		#endregion
	}
}
