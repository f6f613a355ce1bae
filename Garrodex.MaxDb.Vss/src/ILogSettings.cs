/*
 * Log backup options: a media name, two backup flags and a LogTruncateMode.
 */
namespace Garrodex.MaxDb.Vss
{
    public interface ILogSettings
    {
        string MediaName { get; set; }

        bool BackupBeforeSnapshot { get; set; }

        bool BackupOnBackupComplete { get; set; }

        LogTruncateMode TruncateOnBackupComplete { get; set; }
    }
}
