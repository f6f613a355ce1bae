/*
 * Declares the source of the log entries shown for one session key.
 */
using Garrodex.Maxdb.Vss.LogViewer.Model;

namespace Garrodex.Maxdb.Vss.LogViewer.Services
{    
    public interface ILogEntriesReader
    {
        LogEntry[] GetLogEntries(SessionKey sessionKey);
    }
}
