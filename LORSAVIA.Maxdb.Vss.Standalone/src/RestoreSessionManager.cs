/*
 * Keeps restore sessions in a dictionary keyed by id: creating a duplicate id throws, getting an
 * unknown id throws, and removing an unknown id does nothing.
 */
using System;
using System.Collections.Generic;
using LORSAVIA.MaxDb.Vss;

sealed class RestoreSessionManager : IVssRestoreSessionManager
{
    private readonly Dictionary<Guid, VssRestoreSession> _sessions = new Dictionary<Guid, VssRestoreSession>();

    public VssRestoreSession CreateSession(Guid sessionId)
    {
        var session = new VssRestoreSession();
        _sessions.Add(sessionId, session);
        return session;
    }

    public VssRestoreSession GetSession(Guid sessionId)
    {
        return _sessions[sessionId];
    }

    public void RemoveSession(Guid sessionId)
    {
        _sessions.Remove(sessionId);
    }
}
