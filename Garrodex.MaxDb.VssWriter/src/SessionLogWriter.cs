/*
 * Gathers one session's identity and timing, and on close turns it into a notification that is
 * sent through the backup event client. `Initialize` records the log, its type and the session id,
 * and stamps the start time. `Close` builds a `SessionLogData` from those values and the log's
 * result and entries, asks `MapEvent` for an event type, and reports a severity-tagged event only
 * when one is returned. The other members do nothing.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using Garrodex.MaxDb.Vss;
using Garrodex.MaxDb.Vss.IPC;
using Garrodex.MaxDb.Vss.Session;
using Garrodex.MaxDb.Vss.Session.Logging;

[SupportedOSPlatform("windows")]

internal sealed partial class SessionLogWriter : ISessionLogWriter
{
    private readonly WriterInstanceState _writerInstanceState;
    private readonly LoggedComponent _backupEventClient;
    private ISessionLog _sessionLog;
    private SessionLogType _logType;
    private Guid _sessionId;
    private DateTime _startTime;

    public SessionLogWriter(WriterInstanceState writerInstanceState,  
        LoggedComponent backupEventClient)
    {
        _writerInstanceState = writerInstanceState;
        _backupEventClient = backupEventClient;
    }

    public void Initialize(ISessionLog sessionLog, SessionLogType logType, Guid sessionId)
    {
        _sessionLog = sessionLog;
        _logType = logType;
        _sessionId = sessionId;
        // Local clock time; together with `EndTime` taken in `Close`, it spans the time from
        // `Initialize` to `Close`.
        _startTime = DateTime.Now;
    }
  
    public void WriteEntry(SessionLogEntry entry)
    {
    }

    

    public void SetReadyForSnapshot()
    {
    }

  
    public void SetPostSnapshot()
    {

    }

    public ValueTask CleanupSessions(CancellationToken ct)
    {
        return default(ValueTask);
    }

    public void Close()
    {
        // Without a prior `Initialize` there is nothing to report, so `Close` does nothing.
        if (_sessionLog == null)
            return;

    

        var sessionLogData = new SessionLogData
        {
            DbName = _writerInstanceState.DatabaseName,
            LogType = _logType,
            SubType = _sessionLog.SubType,
            SessionId = _sessionId,
            StartTime = _startTime,
            EndTime = DateTime.Now,
            Result = _sessionLog.Result,
            Entries = _sessionLog.Entries.OrderBy(e => e.Timestamp.Ticks).ToArray(),
            Version = "1"
        };


        var eventType = MapEvent(sessionLogData);

        // When no event type is mapped for this session data, nothing is sent.
        if (!eventType.HasValue)
        {
            return;
        }

        var eventMessage = new NotificationEvent
        {
            EventType = eventType.Value,
            DbName = _writerInstanceState.DatabaseName,
            Message = $"{_logType} {_writerInstanceState.DatabaseName} {MapResult(sessionLogData.Result)}",
            Severity = sessionLogData.Result == SessionResult.Failure ? NotificationSeverity.ERROR :
                sessionLogData.Result == SessionResult.Warnings
                    ? NotificationSeverity.WARNING
                    : NotificationSeverity.INFO,
            Session = sessionLogData,

        };

        // The report runs on the thread pool and is not awaited, so `Close` returns at once and
        // does not observe whether sending succeeded.
        Task.Run(() => _backupEventClient.ReportGlobalEventAsync(eventMessage, default));
    }
}
