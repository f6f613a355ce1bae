/*
 * Decorates another command handler: it runs the inner handler first, then checks the session. If
 * the session's log result is Succeeded and its state is not Unknown, it maps the WriterCommand
 * attribute on the command type to an operation name. It then enters that operation on the session
 * log and stores the result on the session. Commands without the attribute, and several writer
 * commands, record nothing.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Garrodex.MaxDb.Vss;
using Garrodex.MaxDb.Vss.Session;
using Microsoft.Extensions.Logging;

/// <summary>
/// Tracks external operation timing for each VSS backup command.
/// </summary>
internal sealed class ExternalOperationLoggingHandler<T> : IAsyncCommandHandler<T>
    where T : SessionCommand, IVvsBackupCommand
{
    private readonly ILogger _logger;
    private readonly IAsyncCommandHandler<T> _inner;
    private readonly IVssBackupSessionManager _sessionManager;

    public ExternalOperationLoggingHandler(
        ILogger logger,
        IAsyncCommandHandler<T> inner,
        IVssBackupSessionManager sessionManager)
    {
        _logger = logger;
        _inner = inner;
        _sessionManager = sessionManager;
    }

    /// <inheritdoc />
    public async ValueTask HandleAsync(T command)
    {
        // Runs before any checks, so the inner handler's effects happen even when no operation is
        // recorded; an exception here skips the logging entirely.
        await _inner.HandleAsync(command).ConfigureAwait(false);

        var session = _sessionManager.GetSession(command.SessionId);

        // A null session, or one with any other result, ends here; the property pattern covers
        // both cases.
        if (session is not { Log.Result: SessionResult.Succeeded })
            return;

        if (session.State == VssBackupSessionState.Unknown)
            return;

        // Only the first WriterCommandAttribute found on T is used; for example, a type marked
        // Freeze yields ExtbackQuiesceFs.
        var attribute = Attribute.GetCustomAttributes(typeof(T))
            .OfType<WriterCommandAttribute>().FirstOrDefault();

        if (attribute == null)
            return;

        var externalOperation = string.Empty;

        switch (attribute.WriterCommand)
        {
            case WriterCommands.Backup:
                externalOperation = "Backup";
                break;
            case WriterCommands.PostRestore:
                externalOperation = "Restore";
                break;
            case WriterCommands.PreRestore:
                externalOperation = "NOA";
                break;
            case WriterCommands.Abort:
                externalOperation = "NOA";
                break;
            case WriterCommands.Freeze:
                externalOperation = "ExtbackQuiesceFs";
                break;
            case WriterCommands.Thaw:
                externalOperation = "ExtbackUnquiesceFs";
                break;
            case WriterCommands.PostSnapshot:
                externalOperation = "ExtbackCreateSnapshots";
                break;
            case WriterCommands.BackupShutdown:
            case WriterCommands.None:
            case WriterCommands.BackupComplete:
            case WriterCommands.Identify:
                break;
            default:
                // Any value not listed above throws here, after the inner handler has already run.
                throw new InvalidOperationException("Resolved command can't be converted to a valid VVS-Command" +
                                                    attribute.WriterCommand);
        }

        if (!string.IsNullOrWhiteSpace(externalOperation))
        {
            session.ExternalOperation = session.Log.EnterOperation(_logger, "Executing " + externalOperation, null);
        }
    }
}
