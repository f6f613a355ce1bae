/*
 * Creates a new DbAdminSession on every call and returns it through an already-completed task.
 */
using System.Threading.Tasks;
using Garrodex.MaxDb.Dbm.Sessions;

public sealed class DbAdminSessionProvider : IAdminSessionProvider
{
    public async Task<IDbAdminSession> OpenSessionAsync()
    {
        return await ValueTask.FromResult<IDbAdminSession>(new DbAdminSession());
    }
}
