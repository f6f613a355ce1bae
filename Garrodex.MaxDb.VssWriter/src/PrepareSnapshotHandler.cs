/*
 * Runs the prepare-snapshot step of a VSS backup session by handing work to other command
 * handlers, each given the same session id and writer. The session's flags decide the steps: an
 * optional log-volume backup, then a snapshot data backup only when both data-volume and snapshot
 * backup are set. History is verified if either backup ran, and the session is then marked
 * PreparedSnapshot.
 */
using Garrodex.MaxDb.Vss;
using Garrodex.MaxDb.Vss.Session;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

internal sealed class PrepareSnapshotHandler(
    ILogger log,
    IVssBackupSessionManager backupManager,
    IAsyncCommandHandler<BackupLogVolumesCommand> backupLogVolumeCommandHandler,
    IAsyncCommandHandler<StartSnapshotBackupCommand> startSnapshotBackupCommandHandler,
    IAsyncCommandHandler<VerifyHistoryCommand> verifyHistoryCommandHandler)
    : IAsyncCommandHandler<PrepareSnapshotCommand>
{
    public async ValueTask HandleAsync(PrepareSnapshotCommand command)
    {
        IVssBackupSession session = backupManager.GetRequiredSession(command.SessionId);
        // Set by each backup step that runs, so that history verification follows only real backup
        // work.
        bool backupCompleted = false;
        using (session.Log.EnterOperation(log, StringTable.qn(-855002158), null))
        {
            if (session.LogBackupBeforeSnapshot)
            {
                // RunsAfterDataBackup is false because this log backup comes before any data
                // backup step.
                await backupLogVolumeCommandHandler.HandleAsync(new BackupLogVolumesCommand
                {
                    SessionId = command.SessionId,
                    Writer = command.Writer,
                    RunsAfterDataBackup = false
                })
                    .ConfigureAwait(false);
                backupCompleted = true;
            }

            if (session.DataVolumeBackup)
            {
                // For example, DataVolumeBackup true with SnapshotBackup false only logs and
                // leaves backupCompleted false, so no verification runs unless the log backup ran.
                if (session.SnapshotBackup)
                {
                    log.LogInformation(StringTable.qn(-855003085), Array.Empty<object>());
                    await startSnapshotBackupCommandHandler.HandleAsync(new StartSnapshotBackupCommand
                    {
                        SessionId = command.SessionId,
                        Writer = command.Writer
                    })
                        .ConfigureAwait(false);
                    backupCompleted = true;
                }
                else
                {
                    log.LogInformation(StringTable.qn(-855003113), Array.Empty<object>());
                }
            }
            else
            {
                log.LogDebug(StringTable.qn(-855000887), Array.Empty<object>());
            }

            if (backupCompleted)
            {
                log.LogDebug(StringTable.qn(-855002951), Array.Empty<object>());
                await verifyHistoryCommandHandler.HandleAsync(new VerifyHistoryCommand
                {
                    SessionId = command.SessionId,
                    Writer = command.Writer
                })
                    .ConfigureAwait(false);
            }

            // Reached only if no handler threw; set even when no backup ran.
            session.State = VssBackupSessionState.PreparedSnapshot;
        }
    }
}
