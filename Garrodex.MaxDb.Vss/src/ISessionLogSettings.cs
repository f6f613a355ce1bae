/*
 * Session-log switch with integer limits on file count and cleanup time.
 */
namespace Garrodex.MaxDb.Vss
{
    public interface ISessionLogSettings
    {
        bool Enabled { get; set; }

        int MaxFiles { get; set; }

        int CleanupTime { get; set; }
    }
}
