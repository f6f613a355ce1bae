/*
 * Gives command handlers a shared way to remove a backup session by id, logging the session's
 * state before removal and logging a warning instead of failing when the manager returns no
 * session.
 */
using System;
using Common.Logging;

class SessionHandlerBase
{
    private readonly LORSAVIA.MaxDb.Vss.IVssBackupSessionManager _sessionManager;
    private readonly ILog _log;

    public SessionHandlerBase(ILogManager logManager, LORSAVIA.MaxDb.Vss.IVssBackupSessionManager sessionManager)
    {
        this._sessionManager = sessionManager;
        // The logger is named after the base type, so entries from every derived handler share it.
        this._log = logManager.GetLogger(typeof(SessionHandlerBase));
    }

    protected void RemoveBackupSession(Guid sessionId)
    {
        var session = this._sessionManager.GetSession(sessionId);

        if (session != null)
        {
            this._log.Debug(m => m("Removing session, state: {0}", session.State));
            this._log.Debug(m => m("Removing session {0}", sessionId));

            this._sessionManager.RemoveSession(sessionId);
        }
        else
        {
            this._log.Warn(m => m("No session exists for id {0}", sessionId));
        }
    }
}
