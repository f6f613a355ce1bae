/*
 * Wraps another post-snapshot handler and, after it finishes, attaches the session's data volume
 * metadata to a writer component. The session is found by the command's id. The update happens
 * only in component mode, with metadata present and a matching component; otherwise it logs which
 * condition failed and changes nothing.
 */
using System.Linq;
using System.Threading.Tasks;
using Garrodex.MaxDb.Vss;
using Garrodex.MaxDb.Vss.Session;
using Microsoft.Extensions.Logging;

/// <summary>
/// Ensures that backup metadata will be added to backups.
/// </summary>
internal sealed class PostSnapshotMetadataHandler<T> : IAsyncCommandHandler<T> where T : PostSnapshotCommand

{
    private readonly ILogger _logger;
    private readonly IVssBackupSessionManager _sessionManager;
    private readonly IAsyncCommandHandler<T> _handler;


    public PostSnapshotMetadataHandler(
        ILogger logger,
        IVssBackupSessionManager sessionManager, 
        IAsyncCommandHandler<T> handler) 
    {
        _logger = logger;
        _sessionManager = sessionManager;
        _handler = handler;
    }
        

    public async ValueTask HandleAsync(T command)
    {
        await _handler.HandleAsync(command).ConfigureAwait(false);

        _logger.LogDebug("Session Handled. Now updated writer metadata");

        var session = _sessionManager.GetRequiredSession(command.SessionId);

        // Only the first component whose name contains "data" is used, and the match is
        // case-sensitive, so "Data" is not found.
        var writerComponent= command.WriterComponents.Components.FirstOrDefault(g=>g.ComponentName.Contains("data"));

        //not in component mode or no metadata or no files?
        if (session.DataVolumesMetadata == null 
            || !session.ComponentMode 
            || writerComponent == null)
        {
            _logger.LogDebug("Not updating metadata, Metadata ok? {0}, ComponentMode ok? {1}, Writer component ok? {2}", 
                session.DataVolumesMetadata != null, session.ComponentMode, writerComponent != null);
            return;
        }

        writerComponent.BackupMetadata = session.DataVolumesMetadata;
        _logger.LogDebug("Updated writer metadata");
    }

}
