/*
 * After a restore, starts snapshot recovery for the restore session named by the command, using
 * that session's data volume metadata. Sessions outside component mode or without a data volume
 * backup are skipped.
 */
using Common.Logging;
using LORSAVIA.MaxDb.Dbm;
using LORSAVIA.MaxDb.Vss;
using LORSAVIA.Vss;

internal sealed class PostRestoreCommandHandler : DataVolumeRestoreBase, ICommandHandler<PostRestoreCommand>
{
    private readonly IVssRestoreSessionManager _sessionManager;
    private readonly ILog _log;

    public PostRestoreCommandHandler(ILogManager logManager, IAuthenticatedSessionSource sessionProvider, IVssRestoreSessionManager sessionManager, IWriterConfigurationService config, IFileSystemService fsService)
        : base(logManager, sessionProvider, config, fsService)
    {
        _sessionManager = sessionManager;
        _log = logManager.GetLogger(typeof(PostRestoreCommandHandler));
    }

    public void Handle(PostRestoreCommand command)
    {
        // The registered RestoreSessionManager throws KeyNotFoundException for an unknown id, so
        // the session must exist already.
        var session = _sessionManager.GetSession(command.SessionId);
        if (!session.ComponentMode)
        {
            _log.Warn("Unmanaged restore mode is not supported");
            return;
        }

        if (!session.DataVolumeBackup)
        {
            _log.Debug("Nothing to do for log volume backup");
            return;
        }
        StartSnapshotRecovery(session.DataVolumesMetadata);
    }
}
