namespace LORSAVIA.MaxDb.Vss
{
    using System;

    /// <summary>
    /// Provides methods to work with backup sessions.
    /// </summary>
    public interface IVssBackupSessionManager
    {
        /// <summary>
        /// Creates a new backup session.
        /// </summary>
        /// <returns>New backup session.</returns>
        VssBackupSession CreateSession(Guid sessionId);

        /// <summary>
        /// Returns a backup session.
        /// </summary>
        /// <returns>Backup session.</returns>
        VssBackupSession GetSession(Guid sessionId);

        /// <summary>
        /// Deletes backup session.
        /// </summary>
        void RemoveSession(Guid sessionId);
    }
}
