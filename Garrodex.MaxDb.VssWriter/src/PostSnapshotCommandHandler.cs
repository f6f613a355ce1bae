/*
 * After the thaw phase, cancels the active snapshot backup, but only for data volume sessions that
 * are copy backups set to roll back immediately. The cancel is delegated to the injected cancel
 * handler, and the session is then flagged to skip finalizing the snapshot backup.
 */
using Garrodex.MaxDb.Vss;
using Garrodex.MaxDb.Vss.Session;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;

internal sealed class PostSnapshotCommandHandler : IAsyncCommandHandler<PostSnapshotCommand>
{
    private readonly ILogger _logger;
    private readonly IVssBackupSessionManager _backupSessionManager;
    private readonly IAsyncCommandHandler<CancelSnapshotBackupCommand> _cancelSnapshotBackupHandler;

    public PostSnapshotCommandHandler(ILogger logger, IVssBackupSessionManager backupSessionManager,
        IAsyncCommandHandler<CancelSnapshotBackupCommand> cancelSnapshotBackupHandler)
    {
        _logger = logger;
        _backupSessionManager = backupSessionManager;
        _cancelSnapshotBackupHandler = cancelSnapshotBackupHandler;
    }


    // thaw phase succeded 
    public async ValueTask HandleAsync(PostSnapshotCommand command)
    {
        var session = _backupSessionManager.GetRequiredSession(command.SessionId);

        // Sessions without a data volume backup return here, so log-only sessions are never rolled
        // back by this handler.
        if (!session.DataVolumeBackup)
        {
            _logger.LogDebug("not a data volume backup. Nothing to do for post snapshot.");
            return;
        }


        // rollback any active backup here if there are any active backups running
        if (session is
            {
                BackupType: Garrodex.Vss.VssBackupType.VSS_BT_COPY, CopyBackupDataVolumeBehaviour: CopyBackupDataVolumeBehaviour.RollbackImmediately
            })
        {
            using var op = session.Log.EnterOperation(_logger, "Rollback active snapshot backup");

            _logger.LogDebug("New state is VSS_WS_STABLE, so we need to rollback backup snapshot"); // but not log backups!
            session.Log.CurrentOperation.AddInformation("Rollback pipeline backup_end calls --complete since its a BackupComplete");

            await _cancelSnapshotBackupHandler.HandleAsync(new CancelSnapshotBackupCommand
            {
                SessionId = command.SessionId,
                Writer = command.Writer
            }).ConfigureAwait(false);

            // Set only after the cancel handler returns; if the cancel throws, the flag stays
            // unset.
            session.SkipFinalizeSnapshotBackup = true;

            _logger.LogInformation("Canceled backup snapshot because session is not backup complete");
        }
    }


}
