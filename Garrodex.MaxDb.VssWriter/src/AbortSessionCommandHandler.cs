/*
 * Handles an abort-session command by passing its session id to the base hook's Abort and
 * returning that ValueTask directly, without awaiting it.
 */
using System.Threading.Tasks;
using Garrodex.MaxDb.Vss;
using Garrodex.MaxDb.Vss.Session;
using Microsoft.Extensions.Logging;

internal sealed class AbortSessionCommandHandler(ILogger logger, IVssBackupSessionManager backupSessionManager)
    : HookBase(logger, backupSessionManager), IAsyncCommandHandler<AbortSessionCommand>
{
    public ValueTask HandleAsync(AbortSessionCommand command)
    {
        return Abort(command.SessionId);
    }
}
