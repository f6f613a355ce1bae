using System;
using System.Collections.Generic;

using LORSAVIA.MaxDb.Vss;

/// <summary>
/// Sessions are stored in a plain dictionary with no locking. Creating a duplicate id throws,
/// getting an unknown id gives null, and removing one throws KeyNotFoundException.
/// </summary>
internal sealed class VssBackupSessionManager : IVssBackupSessionManager
{
  private readonly Dictionary<Guid, VssBackupSession> sessions = new Dictionary<Guid, VssBackupSession>();

  public VssBackupSession CreateSession(Guid sessionId)
  {
    var session = new VssBackupSession();
    this.sessions.Add(sessionId, session);

    return session;
  }

  public VssBackupSession GetSession(Guid sessionId)
  {
    return this.sessions.TryGetValue(sessionId, out var session) ? session : null;
  }

  public void RemoveSession(Guid sessionId)
  {
    // The session's controller is disposed before the session is dropped from the dictionary.
    this.sessions[sessionId].ExternalBackupController?.Dispose();
    this.sessions.Remove(sessionId);
  }
}
