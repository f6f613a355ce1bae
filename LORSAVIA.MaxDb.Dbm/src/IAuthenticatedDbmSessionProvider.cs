namespace LORSAVIA.MaxDb.Dbm
{
    /// <summary>
    /// A session provider whose sessions are logged on to the database manager.
    /// </summary>
    public interface IAuthenticatedDbmSessionProvider : IDbmSessionProvider
    {
    }
}
