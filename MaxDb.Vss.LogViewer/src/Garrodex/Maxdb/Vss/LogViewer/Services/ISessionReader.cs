/*
 * Declares lookups for database names, the sessions of one database, and one session by its key.
 */
using Garrodex.Maxdb.Vss.LogViewer.Model;

namespace Garrodex.Maxdb.Vss.LogViewer.Services
{
    public interface ISessionReader
    {
        SessionLogModel[] GetSessions(string databaseName);
        SessionLogModel GetSession(SessionKey sessionKey);
        string[] GetDatabases();
    }
}
