using System.Collections.Generic;

namespace Garrodex.MaxDb.Vss.IPC;

/// <summary>
/// A notification event to be delivered to notification channels.
/// </summary>
public class NotificationEvent
{
    /// <summary>
    /// EventType and Message are required, so an event cannot be built without them; every other
    /// property may be left unset.
    /// </summary>
    public required NotificationEventType EventType { get; init; }
    public NotificationSeverity Severity { get; init; } = NotificationSeverity.Info;
    public string? DbName { get; init; }
    public required string Message { get; init; }
    public Session.Logging.SessionLogData? Session { get; init; }
    public Dictionary<string, string>? Details { get; init; }
    /// <summary>
    /// Null leaves the channel choice to the receiving side.
    /// </summary>
    public string? TargetChannel { get; init; }
}

/// <summary>
/// Result of sending a notification.
/// </summary>
public class NotificationResult
{
    public bool Success { get; init; }
    /// <summary>
    /// Defaults to an empty array, so Channels is never null unless set so.
    /// </summary>
    public ChannelResult[] Channels { get; init; } = [];
}

public class ChannelResult
{
    public required string Name { get; init; }
    public bool Success { get; init; }
    public string? Error { get; init; }
}
