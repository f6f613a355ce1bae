/*
 * Creates session logs by resolving ISessionLog from the SimpleInjector container and initializing
 * each with its log type and session id before returning it.
 */
using System;
using Garrodex.MaxDb.Vss.Session.Logging;
using SimpleInjector;

internal sealed class SessionLogFactory : ISessionLogFactory
{
    private readonly Container _container;

    public SessionLogFactory(Container container)
    {
        _container = container;
    }
    
    public ISessionLog CreateSessionLog(SessionLogType type, Guid sessionId)
    {
        // Whether this is a new or shared instance depends on how ISessionLog is registered in the
        // container.
        var sessionLog = _container.GetInstance<ISessionLog>();
        sessionLog.Initialize(type, sessionId);
        return sessionLog;
    }
}
