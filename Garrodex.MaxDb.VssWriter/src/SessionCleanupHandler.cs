/*
 * Wraps restore commands: it disposes any external operation on the matching restore session, then
 * runs the inner handler.
 */
using Garrodex.MaxDb.Vss;
using Garrodex.MaxDb.Vss.Session;

sealed class SessionCleanupHandler<T>(IAsyncCommandHandler<T> handler, IVssRestoreSessionManager restoreSessionManager)
    : IAsyncCommandHandler<T> where T : SessionCommand, IVssRestoreCommand
{
    public async ValueTask HandleAsync(T data)
    {
        var session = restoreSessionManager.GetSession(data.SessionId);
        if (session?.ExternalOperation != null)
        {
            session.ExternalOperation.Dispose();
            // After this the session's ExternalOperation is null, so later handlers do not get the
            // disposed operation.
            session.ExternalOperation = null!;
        }

        await handler.HandleAsync(data).ConfigureAwait(false);
    }
}
