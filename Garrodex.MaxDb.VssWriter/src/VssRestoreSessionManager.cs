/*
 * Tracks restore sessions by id in an in-memory dictionary. CreateSession builds each session from
 * a new restore session log, the database name held by WriterInstanceState and the writer
 * settings, then registers it. GetSession returns null for unknown ids, GetRequiredSession throws
 * instead, and RemoveSession drops the entry.
 */
using System;
using System.Collections.Generic;
using Garrodex.MaxDb.Vss;
using Garrodex.MaxDb.Vss.Session;
using Garrodex.MaxDb.Vss.Session.Logging;

internal sealed class VssRestoreSessionManager : IVssRestoreSessionManager
{
    private readonly ISessionLogFactory _sessionLogFactory;
    private readonly IWriterSettingsReader _writerSettingsReader;
    private readonly WriterInstanceState _writerInstanceState;
    private readonly Dictionary<Guid, VssRestoreSession> _restoreSessions;

    public VssRestoreSessionManager(ISessionLogFactory sessionLogFactory, 
        IWriterSettingsReader writerSettingsReader, 
        WriterInstanceState writerInstanceState)
    {
        _sessionLogFactory = sessionLogFactory;
        _writerSettingsReader = writerSettingsReader;
        _writerInstanceState = writerInstanceState;
        _restoreSessions = new Dictionary<Guid, VssRestoreSession>();
    }

    public IVssRestoreSession CreateSession(Guid sessionId)
    {
        var traceContext = _sessionLogFactory.CreateSessionLog(SessionLogType.Restore, sessionId);
        var restoreSession = new VssRestoreSession(traceContext,
            sessionId,
            _writerInstanceState.DatabaseName,
            _writerSettingsReader.GetSettings());
        
        // Dictionary.Add throws ArgumentException for an id that is already registered, after the
        // session log has already been created. An id can be reused only after RemoveSession.
        _restoreSessions.Add(sessionId, restoreSession);
        
        return restoreSession;
    }

    public IVssRestoreSession GetSession(Guid sessionId)
    {
        // Returns null when the id is not present.
        return _restoreSessions.GetValueOrDefault(sessionId);
    }
    
    public IVssRestoreSession GetRequiredSession(Guid sessionId)
    {
        var session = GetSession(sessionId);
        if(session == null)
            throw new InvalidOperationException($"No session with id '{sessionId}' found.");
        return session;
    }

    public void RemoveSession(Guid sessionId)
    {
        // Removing an id that is not present does nothing.
        _restoreSessions.Remove(sessionId);
    }

}
