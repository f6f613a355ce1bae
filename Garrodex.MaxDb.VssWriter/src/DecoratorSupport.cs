/*
 * Three asynchronous command handlers work together around a backup session that is looked up
 * through IVssBackupSessionManager. LoggingCommandHandler wraps any handler: it logs the command,
 * and if the handler throws, it records the exception message on the session before rethrowing.
 * ComponentModeCommandHandler wraps a backup-complete handler and sets DatabaseBackupCompleted
 * from the per-component results before passing the command on. BackupCompleteHandler then
 * finishes the snapshot or logs the outcome, truncates logs or backs up log volumes if the session
 * asks for it, and finally marks the session finished and closes its log.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SimpleInjector;
using Garrodex.MaxDb.Vss;
using Garrodex.MaxDb.Vss.Session;

/// <summary>
/// Wraps another handler of the same command type and adds logging and error recording around it,
/// without changing the command or the result.
/// </summary>
internal sealed class LoggingCommandHandler<T> : IAsyncCommandHandler<T>
{
    private readonly ILogger _logger;
    private readonly IAsyncCommandHandler<T> _decorated;
    private readonly IVssBackupSessionManager _sessionManager;

    
    public LoggingCommandHandler(ILogger logger, 
        IAsyncCommandHandler<T> decorated, IVssBackupSessionManager sessionManager)
    {
        _logger = logger;
        _decorated = decorated;
        _sessionManager = sessionManager;
    }

    public async ValueTask HandleAsync(T command)
    {
        
        var commandName = typeof(T).Name;
        // If T carries a WriterCommandAttribute, its WriterCommand value replaces the type name in
        // the log; otherwise the plain type name is logged.
        var writerCommandAttribute = typeof(T).GetCustomAttributes().OfType<WriterCommandAttribute>().FirstOrDefault();
        if (writerCommandAttribute != null)
            commandName = writerCommandAttribute.WriterCommand.ToString();

        _logger.LogDebug("Handling command {command} with {writer}", 
            commandName, _decorated.GetType());

        try
        {
            await _decorated.HandleAsync(command).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            // The error is recorded only for SessionCommand instances whose session still exists.
            // The bare throw then rethrows with the original stack, so callers still see the
            // failure.
            if (command is SessionCommand sessionCommand &&
                _sessionManager.GetSession(sessionCommand.SessionId) is { } session)
            {
                session.Log.CurrentOperation.AddError(e.Message);
            }

            throw;
        }
    }
}
internal sealed class BackupCompleteHandler : IAsyncCommandHandler<BackupCompleteCommand>
{
    private readonly ILogger _logger;
    private readonly IVssBackupSessionManager _sessionManager;
    private readonly IAsyncCommandHandler<FinishSnapshotBackupCommand> _finishSnapshotBackupHandler;
    private readonly IAsyncCommandHandler<TruncateLogFilesCommand> _truncateLogHandler;
    private readonly IAsyncCommandHandler<BackupLogVolumesCommand> _backupLogVolumesHandler;


    public BackupCompleteHandler(ILogger logger,
        IVssBackupSessionManager sessionManager,
        IAsyncCommandHandler<FinishSnapshotBackupCommand> finishSnapshotBackupHandler,
        IAsyncCommandHandler<TruncateLogFilesCommand> truncateLogHandler,
        IAsyncCommandHandler<BackupLogVolumesCommand> backupLogVolumesHandler)
    {
        _logger = logger;
        _sessionManager = sessionManager;
        _finishSnapshotBackupHandler = finishSnapshotBackupHandler;
        _truncateLogHandler = truncateLogHandler;
        _backupLogVolumesHandler = backupLogVolumesHandler;
    }

    public async ValueTask HandleAsync(BackupCompleteCommand command)
    {
        // The null check guards against GetRequiredSession returning null and turns that case into
        // an InvalidDataException.
        var session = _sessionManager.GetRequiredSession(command.SessionId);
        if (session == null)
            throw new InvalidDataException($"Backup session {command.SessionId} was not found.");

        // Every step below runs inside one logged operation, which ends when the using block is
        // disposed, before the session state changes.
        using (session.Log.EnterOperation(_logger, "on backup complete"))
        {
            // Snapshot sessions hand the final step to the finish handler unless
            // SkipFinalizeSnapshotBackup is set. Other sessions only log success or failure.
            if (session.SnapshotBackup)
            {
                if (!session.SkipFinalizeSnapshotBackup)
                {
                    await _finishSnapshotBackupHandler.HandleAsync(new FinishSnapshotBackupCommand()
                    {
                        SessionId = command.SessionId,
                        DatabaseBackupCompleted = command.DatabaseBackupCompleted,
                        Writer = command.Writer
                    }).ConfigureAwait(false);
                }
            }
            else
            {

                if (command.DatabaseBackupCompleted)
                {
                    session.Log.CurrentOperation.AddInformation("Backup completed successfully");
                }
                else
                {
                    session.Log.CurrentOperation.AddError("Backup not completed successfully");
                }
            }
           
            // Logs are truncated only after a completed backup and only when a truncate mode is
            // configured, so a failed backup never truncates logs.
            if (command.DatabaseBackupCompleted
                && session.LogTruncateMode != LogTruncateMode.None)
            {
                await _truncateLogHandler.HandleAsync(new TruncateLogFilesCommand()
                {
                    SessionId = command.SessionId,
                    Writer = command.Writer,
                }).ConfigureAwait(false);

            }

            // Log volumes are backed up whether or not the data backup completed.
            // RunsAfterDataBackup tells that handler it runs at the end of a data backup.
            if (session.LogBackupOnBackupComplete)
            {
                await _backupLogVolumesHandler.HandleAsync(new BackupLogVolumesCommand()
                {
                    SessionId = command.SessionId,
                    Writer = command.Writer,
                    RunsAfterDataBackup = true
                }).ConfigureAwait(false);
            }
        }

        // If any inner handler throws, these two lines are skipped: the state stays as it was and
        // the log stays open.
        session.State = VssBackupSessionState.BackupFinished;
        session.Log.Close();
    }
}
[SupportedOSPlatform("windows")]
internal sealed class ComponentModeCommandHandler<T> : IAsyncCommandHandler<T>
    where T : BackupCompleteCommand
{


    private readonly ILogger _logger;
    private readonly IAsyncCommandHandler<T> _decorated;
    private readonly IVssBackupSessionManager _sessionManager;

    public ComponentModeCommandHandler(ILogger logger, IAsyncCommandHandler<T> decorated, IVssBackupSessionManager sessionManager)
    {
        _logger = logger;
        _decorated = decorated;
        _sessionManager = sessionManager;
    }

    public async ValueTask HandleAsync(T command)
    {

        var session = _sessionManager.GetRequiredSession(command.SessionId);

        _logger.LogInformation("handle complete component mode flag");

        // Reset to false so that only the evidence gathered below can set it to true. Any value
        // the caller set is overwritten.
        command.DatabaseBackupCompleted = false;

        if (session.ComponentMode)
        {
            var components = command.WriterComponents.Components;
            foreach (var component in components)
            {

                if (component.BackupOptions != null)
                {
                    foreach (var option in component.BackupOptions)
                    {
                        _logger.LogDebug("BackupOption: {name} = {Value}", component.ComponentName, option);
                    }
                }
                
                
                _logger.LogDebug("Component:{name}; Result:{result}",component.ComponentName , component.BackupSucceeded);


                // Only components whose name contains "Data" (case-sensitive) count toward the
                // result; the others are just logged. One successful Data component is enough. For
                // example, Data1 failed and Data2 succeeded gives true.
                if (!component.ComponentName.Contains("Data")) continue;

                if(component.BackupSucceeded)
                    command.DatabaseBackupCompleted = true;
                else
                {

                    // For a failed Data component, Never leaves the flag unchanged, Auto sets it
                    // true only on Hyper-V, and Always sets it true. Nothing in the loop sets it
                    // back to false.
                    switch (session.IgnoreComponentModeBackupResult)
                    {
                        case AutoBoolean.Never:
                            continue;
                        case AutoBoolean.Auto:
                            if (Garrodex.MaxDb.Vss.OSVersion.OSVersion.VirtualMachineType != Garrodex.MaxDb.Vss.OSVersion.VirtualMachineType.HyperV) continue;

                            _logger.LogDebug("Running on Hyper-V, ignore component mode result {result}",
                                component.BackupSucceeded);
                            command.DatabaseBackupCompleted = true;
                            continue;

                        case AutoBoolean.Always:
                            _logger.LogDebug("Ignoring component mode result {result}", component.BackupSucceeded);
                            command.DatabaseBackupCompleted = true;
                            continue;
                        default:
                            continue;

                    }
                }
            }
        }
        else
        {
            // Outside component mode, the backup always counts as completed.
            command.DatabaseBackupCompleted = true;
        }

        await _decorated.HandleAsync(command).ConfigureAwait(false);

    }
}
