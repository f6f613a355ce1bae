namespace LORSAVIA.MaxDb.Vss
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using Properties;
    using LORSAVIA.Vss;

    /// <summary>
    /// Represents the state of a backup (create or reset).
    /// </summary>
    public class VssBackupSession
    {
        /// <summary>
        /// Gets or sets state of the backup.
        /// </summary>
        public VssBackupSessionState State { get; set; }

        #region Inherited from ClientOptions

        /// <summary>
        /// Gets or sets a value indicating whether the command is executed for writer components.
        /// </summary>
        public bool ComponentMode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether backup is made using snapshots.
        /// </summary>
        public bool SnapshotBackup { get; set; }
        #endregion

        /// <summary>
        /// Gets or sets type of the backup.
        /// </summary>
        public VssBackupType BackupType { get; set; }

        /// <summary>
        /// Gets or sets media names used for log backups. If not specified, default media are used.
        /// </summary>
        public IList<FileLogInfo> LogMedia { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether log should be saved before snapshot.
        /// </summary>
        public bool LogBackupBeforeSnapshot { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether log should be saved on backup complete event.
        /// </summary>
        public bool LogBackupOnBackupComplete { get; set; }

        /// <summary>
        /// Gets or sets log truncation mode.
        /// </summary>
        public LogTruncateMode LogTruncateMode { get; set; }

        /// <summary>
        /// Gets or sets the path to the media for backup saving.
        /// </summary>
        public string BackupMedia { get; set; }

        /// <summary>
        /// Gets or sets data volumes metadata.
        /// </summary>
        public string DataVolumesMetadata { get; set; }

        /// <summary>
        /// Gets or sets an external backup controller.
        /// </summary>
        public IDisposable ExternalBackupController { get; set; }

        /// <summary>
        /// Gets or sets the data volumes.
        /// </summary>
        public IEnumerable<DataVolumeInfo> DataVolumes { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether data volume backup should be made.
        /// </summary>
        public bool DataVolumeBackup { get; set; }

        /// <summary>
        /// Gets or sets the name of the database.
        /// </summary>
        public string DatabaseName { get; set; }

        /// <summary>
        /// Gets or sets the copy backup data volume behaviour.
        /// </summary>
        public CopyBackupDataVolumeBehaviour CopyBackupDataVolumeBehaviour { get; set; }

        /// <summary>
        /// Format the state to be written to the Windows event log.
        /// </summary>
        public string TraceToLog()
        {
            // Each field goes on its own line, so the summary holds one line per setting in the
            // order written below. Editing or adding a line changes the text written to the event
            // log.
            StringBuilder sb = new StringBuilder();

            // string.Format renders a null argument as empty text, so an unset DatabaseName,
            // BackupMedia or DataVolumesMetadata yields a blank value rather than an exception. A
            // template whose placeholder index exceeds the single argument throws FormatException.
            sb.AppendLine(string.Format(Resources.SessionStateTraceTemplate, State));
            // DatabaseName comes second, after State, even though it sits lower among the
            // properties.
            sb.AppendLine(string.Format(Resources.SessionDatabaseNameTrace, DatabaseName));
            sb.AppendLine(string.Format(Resources.SessionComponentModeTraceTemplate, ComponentMode));
            sb.AppendLine(string.Format(Resources.SessionSnapshotBackupTraceTemplate, SnapshotBackup));
            sb.AppendLine(string.Format(Resources.SessionBackupTypeTraceTemplate, BackupType));
            sb.AppendLine(string.Format(Resources.SessionLogBackupBeforeSnapshotTraceTemplate, LogBackupBeforeSnapshot));
            sb.AppendLine(string.Format(Resources.SessionLogBackupOnBackupCompleteTraceTemplate, LogBackupOnBackupComplete));
            // Enums are formatted by member name, so a value such as LogTruncateMode.FullBackup
            // prints "FullBackup". A value with no defined member prints as its number.
            sb.AppendLine(string.Format(Resources.SessionLogTruncateModeTraceTemplate, LogTruncateMode));
            sb.AppendLine(string.Format(Resources.SessionBackupMediaTraceTempate, BackupMedia));
            // DataVolumesMetadata is a plain string here and prints as is. It can be long, which
            // makes the event log entry long too.
            sb.AppendLine(string.Format(Resources.SessionDataVolumesMetadataTraceTempate, DataVolumesMetadata));
            sb.AppendLine(string.Format(Resources.SessionDataVolumeBackupTraceTempate, DataVolumeBackup));
            // LogMedia, DataVolumes and ExternalBackupController are left out of the trace.
            sb.AppendLine(string.Format(Resources.SessionCopyBackupDataVolumeBehaviourTraceTempate, CopyBackupDataVolumeBehaviour));

            return sb.ToString();
        }
    }
}
