/*
 * Handles an abort-session command by removing the backup session with the command's id through
 * the base class's RemoveBackupSession.
 */
using Common.Logging;
using LORSAVIA.MaxDb.Vss;

internal sealed class AbortSessionCommandHandler : SessionHandlerBase, ICommandHandler<AbortSessionCommand>
{
    public AbortSessionCommandHandler(ILogManager logManager,IVssBackupSessionManager sessionManager)
        : base(logManager, sessionManager)
    {
    }

    public void Handle(AbortSessionCommand command)
    {
        RemoveBackupSession(command.SessionId);
    }
}
