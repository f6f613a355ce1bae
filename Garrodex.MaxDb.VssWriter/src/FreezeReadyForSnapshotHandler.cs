/*
 * On a freeze command, looks up the backup session and marks its log as ready for a snapshot,
 * completing synchronously.
 */
using Garrodex.MaxDb.Vss;
using Garrodex.MaxDb.Vss.Session;

sealed class FreezeReadyForSnapshotHandler(IVssBackupSessionManager backupSessionManager) : IAsyncCommandHandler<FreezeCommand>
{
    public ValueTask HandleAsync(FreezeCommand data)
    {
        var session = backupSessionManager.GetRequiredSession(data.SessionId);

        session.Log.SetReadyForSnapshot();

        return ValueTask.CompletedTask;
    }
}
