/*
 * Handles a backup shutdown command by removing the backup session with the command's id through
 * the shared base class, which only logs a warning when no such session exists.
 */
#region

using Common.Logging;
using JetBrains.Annotations;
using LORSAVIA.MaxDb.Vss;

#endregion

internal sealed class BackupShutdownHandler : SessionHandlerBase,
    ICommandHandler<BackupShutdownCommand>
{
    #region Constructors and Destructors

    public BackupShutdownHandler([NotNull] ILogManager logManager, [NotNull] IVssBackupSessionManager sessionManager)
        : base(logManager, sessionManager)
    {
    }

    #endregion

    #region Public Methods and Operators

    public void Handle([NotNull] BackupShutdownCommand command)
    {
        this.RemoveBackupSession(command.SessionId);
    }

    #endregion
}
