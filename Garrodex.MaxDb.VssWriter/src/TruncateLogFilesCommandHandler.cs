/*
 * Deletes log backup files for a backup session when the session's truncation settings call for
 * it. Each non-snapshot log media gets its own logged operation. Files in the media's path whose
 * names start with the media's file name are deleted one by one, and each result is recorded as
 * information or a warning on that operation.
 */
using System.IO;
using Garrodex.MaxDb.Vss;
using Garrodex.MaxDb.Vss.Session;
using Garrodex.MaxDb.Vss.Session.Logging;
using Microsoft.Extensions.Logging;

sealed class TruncateLogFilesCommandHandler(ILogger logger, IVssBackupSessionManager backupSessionManager, IFileSystemService fileSystem) :
    IAsyncCommandHandler<TruncateLogFilesCommand>
{
    public ValueTask HandleAsync(TruncateLogFilesCommand data)
    {
        var session = backupSessionManager!.GetRequiredSession(data.SessionId);


        // Continues only for LogTruncateMode.Log, or for a full backup with LogTruncateMode.Data;
        // for example, a differential backup in Data mode returns here without deleting anything.
        if (session.LogTruncateMode != LogTruncateMode.Log &&
            session is not { BackupType: Garrodex.Vss.VssBackupType.Full, LogTruncateMode: LogTruncateMode.Data })
            return ValueTask.CompletedTask;

        foreach (var logMedia in
                 (session.LogMedia ?? []).Where(x => !x.SnapshotBackup))
        {
            var innerOp = session.Log.EnterOperation(logger,
                $"Deleting files created by media {logMedia.Media}...", new {LogMediaName = logMedia.Media});
            try
            {
                // The continue still passes through the finally, so the operation is disposed even
                // for a skipped media.
                if (string.IsNullOrWhiteSpace(logMedia.FilePath))
                {
                    innerOp.AddWarning($"Skip Deleting LOG files, because media file path {logMedia.FilePath} is empty", null!);
                    continue;
                }

                // A trailing wildcard is appended to the media file name to form the search
                // pattern.
                var logFiles = fileSystem.GetFiles(logMedia.FilePath, logMedia.FileName + "*").ToArray();
                if (!logFiles.Any())
                {
                    innerOp.AddInformation($"No LOG files found", null!);
                }

                foreach (var logFile in logFiles)
                {
                    if (string.IsNullOrWhiteSpace(logFile))
                        continue;

                    logger.LogDebug("Cleaning Logs for: {LogFile}", logFile);

                    try
                    {
                        fileSystem.FileDelete(logFile);
                        innerOp.AddInformation($"Deleted [{Path.GetFileName(logFile)}].", logFile);
                    }
                    catch (IOException e)
                    {
                        // Only an IOException becomes a warning, so the loop goes on to the next
                        // file; any other exception leaves the method after the finally disposes
                        // the operation.
                        innerOp.AddWarning(
                            $"Deletion of [{Path.GetFileName(logFile)}] not possible. IO exception: {e.Message}",
                            new {LogFile = logFile, LogError = e.Message});
                        logger.LogDebug(e,
                            "Could not delete: [{MediaPath}]. This can indicate, that a snapshot is required for backup.",
                            logFile);
                    }
                }
            }
            finally
            {
                innerOp?.Dispose();
            }
        }

        return ValueTask.CompletedTask;
    }
}
