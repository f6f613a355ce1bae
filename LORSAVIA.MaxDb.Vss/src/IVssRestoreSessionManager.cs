using System;

namespace LORSAVIA.MaxDb.Vss
{
    /// <summary>
    /// This interface mirrors IVssBackupSessionManager but is keyed by its own session IDs, so a
    /// restore session ID does not retrieve a backup session.
    /// </summary>
    public interface IVssRestoreSessionManager
    {
        /// <summary>
        /// Creates a new restore session.
        /// </summary>
        /// <returns>New restore session.</returns>
        VssRestoreSession CreateSession(Guid sessionId);

        /// <summary>
        /// Returns a restore session.
        /// </summary>
        /// <returns>Restore session.</returns>
        VssRestoreSession GetSession(Guid sessionId);

        /// <summary>
        /// Deletes restore session.
        /// </summary>
        void RemoveSession(Guid sessionId);
    }
}
