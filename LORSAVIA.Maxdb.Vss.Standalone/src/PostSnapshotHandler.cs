/*
 * Acts after the snapshot for a session found by id. For a data volume backup of type Copy with
 * Sync behaviour, it cancels the external backup through the session's controller within a
 * 60-second ActionWithTimeout. In every other case it only logs or does nothing, and it never
 * changes the session state.
 */
using System;

using Common.Logging;

using LORSAVIA.MaxDb.Dbm.Backup;
using LORSAVIA.MaxDb.Vss;
using LORSAVIA.Vss;

internal sealed class PostSnapshotHandler : ICommandHandler<PostSnapshotCommand>
{
  private readonly IVssBackupSessionManager sessionManager;
  private readonly ILog log;

  public PostSnapshotHandler(ILogManager logManager, IVssBackupSessionManager sessionManager)
  {
    this.sessionManager = sessionManager;
    this.log = logManager.GetLogger(typeof(PostSnapshotHandler));
  }

  public void Handle(PostSnapshotCommand command)
  {
    var session = this.sessionManager.GetSession(command.SessionId);

    if (!session.DataVolumeBackup)
    {
      this.log.Debug("No data volume backup to prepare");
      return;
    }

    // Both conditions are needed, so a Copy backup with any other behaviour is left untouched
    // here.
    if (session.BackupType == VssBackupType.Copy &&
        session.CopyBackupDataVolumeBehaviour == CopyBackupDataVolumeBehaviour.Sync)
    {
      this.log.Debug("Only filedevices snapshot");

      var controller = session.ExternalBackupController as ExternalBackupController;
      ActionWithTimeout.Run(TimeSpan.FromSeconds(60), "FinishSnapshot", () =>
      {
        controller.CancelBackup();
      });

      this.log.Info("External backup finished");
    }
  }
}
