/*
 * Wraps an IInternalDbmSession as an IDbmSession offering text commands, logon and a connection
 * probe. Every command goes through SendCommand to the inner session. The async variants run that
 * blocking call on a pool thread and poll it, forwarding cancellation to the inner session's
 * Cancel. A failed probe closes the session. Close and Dispose both release the inner session and
 * set it to null, after which IsConnected and IsConnectedAsync return false without contacting the
 * server.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using System.Threading.Tasks;

namespace LORSAVIA.MaxDb.Dbm.Internal
{
    public class DbmSession : MarshalByRefObject, IDbmSession, IDisposable
    {
        private IInternalDbmSession _innerSession;

        public DbmSession(IInternalDbmSession internalSession)
        {
            _innerSession = internalSession;
        }

        public bool IsConnected
        {
            get
            {
                if (_innerSession == null)
                    return false;
                try
                {
                    // The user_name_get command serves only as a round trip: its reply is
                    // discarded, and any exception counts as a lost connection.
                    _innerSession.SendCommand("user_name_get");
                    return true;
                }
                catch
                {
                    Close();
                }

                return false;
            }
        }

        public bool IsAuthenticated { get; private set; }

        public Task<bool> IsConnectedAsync()
        {
            return IsConnectedAsync(CancellationToken.None);
        }

        public async Task<bool> IsConnectedAsync(CancellationToken cancellationToken)
        {
            if (_innerSession == null)
                return false;

            try
            {
                await SendCommandAsync("user_name_get", cancellationToken);
                return true;
            }
            catch
            {
                Close();
            }

            return false;
        }

        public void Logon(string username, SecureString password)
        {
            // Cleared first so that a logon whose command throws leaves the session marked
            // unauthenticated, even if an earlier logon succeeded.
            IsAuthenticated = false;

            var unmanagedString = IntPtr.Zero;
            try
            {
                // The password is copied to unmanaged memory and then into a managed string for
                // the command text; the finally block zeroes and frees the unmanaged copy.
                unmanagedString = Marshal.SecureStringToGlobalAllocUnicode(password);
                SendCommand($"user_logon {username},{Marshal.PtrToStringUni(unmanagedString)}");
                IsAuthenticated = true;
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
            }
        }

        public Task LogonAsync(string username, SecureString password)
        {
            return LogonAsync(username, password, CancellationToken.None);
        }

        public async Task LogonAsync(string username, SecureString password, CancellationToken cancellationToken)
        {
            // Same steps as Logon, but the command is awaited.
            IsAuthenticated = false;

            var unmanagedString = IntPtr.Zero;
            try
            {
                unmanagedString = Marshal.SecureStringToGlobalAllocUnicode(password);
                await SendCommandAsync($"user_logon {username},{Marshal.PtrToStringUni(unmanagedString)}",
                    cancellationToken);
                IsAuthenticated = true;
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
            }
        }

        public string SendCommand(string command)
        {
            return _innerSession.SendCommand(command);
        }

        public Task<string> SendCommandAsync(string command)
        {
            return SendCommandAsync(command, CancellationToken.None);
        }

        public async Task<string> SendCommandAsync(string command, CancellationToken cancellationToken)
        {
            // Passing the token to Task.Run means an already-cancelled token keeps the command
            // from starting. The loop then sees a completed task, and the final await throws.
            var sendCommandTask = Task.Run(() => SendCommand(command), cancellationToken);

            // Polling every 100 ms lets cancellation be checked while the blocking call runs. A
            // command that takes 250 ms is noticed after the third delay, about 300 ms in.
            while (!sendCommandTask.IsCompleted)
            {
                // Cancel runs on its own task, then OperationCanceledException is thrown; the
                // command task keeps running until the server side returns. The delay itself is
                // not cancelled, so a cancellation during it still reaches the server here.
                if (cancellationToken.IsCancellationRequested)
                    Task.Run(() =>
                    {
                        _innerSession.Cancel();
                    }, CancellationToken.None);

                cancellationToken.ThrowIfCancellationRequested();
                await Task.Delay(100);
            }

            // A failed command rethrows here as it is.
            return await sendCommandTask;
        }

        #region IDisposable Support

        #region IDisposable implementation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region IClosable implementation

        /// <summary>
        /// Close does the same as Dispose, so either may be called. A second call finds the field
        /// already null and does nothing.
        /// </summary>
        public void Close()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #endregion

        protected virtual void Dispose(bool disposing)
        {
            if (disposing == false)
                return;
            // Release failures are ignored so that the field is always cleared and the session
            // counts as closed.
            if (_innerSession != null)
                try
                {
                    _innerSession.Release();
                }
                catch
                {
                    //
                }

            _innerSession = null;
        }
    }
}
