/*
 * Defines the change notice sent for a watched session and the watcher contract that the view
 * models call to start and stop watching a single session or all sessions of a database.
 */
using Garrodex.Maxdb.Vss.LogViewer.Model;

namespace Garrodex.Maxdb.Vss.LogViewer.Services
{
    public class SessionChangeEvent
    {
        public SessionKey SessionKey { get; set; }

        public SessionChangeType ChangeType { get; set; }
    }
    public enum SessionChangeType
    {
        Created,
        Deleted,
        Changed
    }

    public interface ISessionWatcher
    {        
        void WatchSession(SessionKey sessionKey);
        void WatchDatabase(string databaseName);
        void StopWatchingSession(SessionKey sessionKey);
        void StopWatchingDatabase(string databaseName);

    }
}
