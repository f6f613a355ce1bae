/*
 * Prepares each log backup medium of a VSS backup session by starting a database log backup on it
 * through an admin session. After the session's log media are read, one admin session is opened
 * and used for every command. The autolog updater is suspended if `dbm_state` reports it running,
 * and the backup source is marked as VSS. Each medium is then handled in turn: autolog media on
 * older database versions get the catalog cleanup parameter switched to DEFAULT around
 * `backup_start`, and two known DBM conflict errors are logged and skipped.
 */
using Garrodex.MaxDb.Dbm.Exceptions;
using Garrodex.MaxDb.Dbm.Sessions;
using Garrodex.MaxDb.Vss;
using Garrodex.MaxDb.Vss.Session;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;

internal sealed class BackupLogVolumesCommandHandler : IAsyncCommandHandler<BackupLogVolumesCommand>
{
    private readonly ILogger _logger;
    private readonly IVssBackupSessionManager _backupSessionManager;
    private readonly IAdminSessionProvider _adminSessionProvider;

    public BackupLogVolumesCommandHandler(ILogger logger, 
        IVssBackupSessionManager backupSessionManager,
        IAdminSessionProvider adminSessionProvider)
    {
        _logger = logger;
        _backupSessionManager = backupSessionManager;
        _adminSessionProvider = adminSessionProvider;
    }

    public async ValueTask HandleAsync(BackupLogVolumesCommand command)
    {

        var session = _backupSessionManager.GetRequiredSession(command.SessionId);

        // The media are read into an array once, so the emptiness check and the loop see the same
        // items; a null `LogMedia` and an empty list both return before any admin session is
        // opened.
        var logMedias = session.LogMedia?.ToArray();

        if (logMedias == null || logMedias.Length <= 0)
            return;

        // The operation scope spans the suspend, the parameter set and every medium, and it closes
        // when the method exits, including when an exception is rethrown.
        using var sessionOp = session.Log.EnterOperation(_logger, "Invoking database backup catalog cleanup task");

        // 1. Pause autolog backup
        //    (so no other log backups are allowed in parallel 
        //     - or scheduled ones are started)
        //
        // 2. Send Backup Parameter to mark backup source as snapshot

        await using var dbAdminSession = await _adminSessionProvider.OpenAdminSessionAsync().ConfigureAwait(false);

        var dbmState = await dbAdminSession.SendCommandAsync("dbm_state 0").ConfigureAwait(false);

        // The updater is detected only by this exact text in the state reply; any other wording
        // leaves it unsuspended.
        if (dbmState.Contains("Autolog updater task is running and not suspended."))
        {
            session.Log.CurrentOperation.AddInformation("Temporarily suspending autolog.");
            await dbAdminSession.SendCommandAsync("suspend updater").ConfigureAwait(false);
        }

        //  2. Send Backup Parameter to mark backup source as snapshot
        await dbAdminSession.SendCommandAsync($"backup_parameter_set -DBBackupSource VSS").ConfigureAwait(false);


        foreach (var logMedia in logMedias)
        {
            using var op = session.Log.EnterOperation(
                _logger, $"Preparing log backup targets/media {logMedia.Media}",
                new MediaHolder<FileLogInfo>(logMedia));

            // Reset for every medium, so the finally block restores the cleanup parameter only for
            // a medium that actually changed it.
            var cleanupTaskTypeChanged = false;

            try
            {
                if (logMedia.Autolog)
                {
                    _logger.LogDebug("Check database version");

                    // The version is queried again for each autolog medium. A reply that is not a
                    // version string makes `Version.Parse` throw, which the `DbmException` catch
                    // does not handle.
                    var version = Version.Parse(await dbAdminSession.SendCommandAsync("dbm_info version full").ConfigureAwait(false));

                    if (version < new Version(7, 9, 4, 3))
                    {
                        _logger.LogDebug("DB version is older than v.7.9.4.3 (Version: {Version});", version);

                        _logger.LogDebug("Check for catalog cleanup task parameter");

                        var cleanupTaskType = await dbAdminSession.SendCommandAsync("dbm_configget -n BackupCatalogCleanupTaskType")
                            .ConfigureAwait(false);

                        // The parameter is changed only when its current value contains
                        // `CATALOG_CLEANUP_TASK_TYPE`; the finally block writes exactly that value
                        // back.
                        if (cleanupTaskType.Contains("CATALOG_CLEANUP_TASK_TYPE"))
                        {
                            _logger.LogDebug("Set catalog cleanup task to DEFAULT.");

                            await dbAdminSession.SendCommandAsync(
                                "dbm_configset -n BackupCatalogCleanupTaskType DEFAULT").ConfigureAwait(false)
                                ;

                            cleanupTaskTypeChanged = true;
                        }
                        else
                        {
                            _logger.LogDebug("Catalog cleanup task parameter needs no change.");
                        }
                    }
                    else
                    {
                        _logger.LogDebug("DB version is fine: v.{Version}", version);
                    }
                }

                // Media without `Autolog` reach this command directly, with no version or
                // parameter check.
                await dbAdminSession.SendCommandAsync($"backup_start {logMedia.Media}")
                    .ConfigureAwait(false);
            }
            catch (DbmException ex)
            {
                _logger.LogDebug(ex, "DbmException: {ErrorId}, ErrorCode: {ErrorCode}", ex.ErrorId, ex.ErrorCode);

                if (ex.Message.Contains("DBM Error 6010: Backup conflict"))
                {
                    _logger.LogInformation("A current backup is running at regular end. " +
                                           "Keep current log backup untouched. Snapshot Backup can continue.");
                    // `continue` still runs the finally block, so a changed parameter is restored
                    // before the next medium.
                    continue;
                }

                if (ex.Message.Contains("DBM Error 5512: System remains in conflict state"))
                {

                    // Either way the conflict is logged and not rethrown. Only the message
                    // differs, depending on whether this runs after the data backup.
                    if (command.RunsAfterDataBackup)
                    {
                        session.Log.CurrentOperation.AddWarning("System remain in a conflict state of a current backup. " +
                                                                    "No further log volume preparation needed in this case. " +
                                                                    "Backup can continue.");
                    }
                    else
                    {
                        session.Log.CurrentOperation.AddInformation("Log already closed (This might happens if failonconflict is set to no)");

                    }

                    continue;
                }

                // Any other DBM error stops the loop, so later media are not started. The finally
                // block still restores the parameter first.
                throw;
            }
            finally
            {
                if (cleanupTaskTypeChanged)
                {
                    _logger.LogDebug("Restore catalog cleanup task parameter.");

                    await dbAdminSession.SendCommandAsync(
                        "dbm_configset -n BackupCatalogCleanupTaskType CATALOG_CLEANUP_TASK_TYPE").ConfigureAwait(false);
                }
            }
        } // foreach
    }
}
