/*
 * A disposable connection to a DBM server that sends text commands and returns text replies, and
 * reports its logon state and connection status. Each async member is marked obsolete and mirrors
 * a synchronous one.
 */
using System.Threading;
using System.Threading.Tasks;

namespace LORSAVIA.MaxDb.Dbm
{
    public interface IDbmSession : System.IDisposable
	{
        string SendCommand(string command);
        [System.Obsolete("Async methods will be removed, use SendCommand")]
        Task<string> SendCommandAsync(string command);
        [System.Obsolete("Async methods will be removed, use SendCommand")]
        Task<string> SendCommandAsync(string command, CancellationToken cancellationToken);

        /// <summary>
        /// Takes the password as a SecureString; AuthenticatedDbmSessionManager calls this with its
        /// stored credentials when IsAuthenticated is false.
        /// </summary>
        void Logon(string username, System.Security.SecureString password);
        [System.Obsolete("Async methods will be removed, use Logon")]
        Task LogonAsync(string username, System.Security.SecureString password);
        [System.Obsolete("Async methods will be removed, use Logon")]
        Task LogonAsync(string username, System.Security.SecureString password, CancellationToken cancellationToken);

        void Close();

		bool IsAuthenticated { get; }

		bool IsConnected { get; }
        [System.Obsolete("Async methods will be removed, use IsConnected")]
        Task<bool> IsConnectedAsync();
        [System.Obsolete("Async methods will be removed, use IsConnected")]
        Task<bool> IsConnectedAsync(CancellationToken cancellationToken);
	}
}
