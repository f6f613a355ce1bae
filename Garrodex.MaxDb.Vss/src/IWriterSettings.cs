/*
 * Gathers the writer options: mode, media name, recovery and copy-backup choices, a three-state
 * AutoBoolean and instance name; log and session-log settings are getter-only, so through this
 * interface only their own properties can change.
 */
namespace Garrodex.MaxDb.Vss
{
    public interface IWriterSettings
    {
        VssWriterMode Mode { get; set; }

        string MediaName { get; set; }

        bool EnableAutoRecovery { get; set; }

        CopyBackupDataVolumeBehaviour CopyBackupDataVolumeBehaviour { get; set; }

        CopyBackupAutoRecoveryBehaviour CopyBackupAutoRecoveryBehaviour { get; set; }

        AutoBoolean IgnoreComponentModeBackupResult { get; set; }

        ILogSettings LogSettings { get;  }

        ISessionLogSettings SessionLogSettings { get;  }

        string InstanceName { get; set; }
    }
}
