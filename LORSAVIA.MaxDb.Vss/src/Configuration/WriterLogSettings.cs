/*
 * Maps the log element of the writer section onto typed properties for log backups and exposes
 * them through ILogSettings. Each property reads and writes the attribute of the same name.
 */
using System.Configuration;

namespace LORSAVIA.MaxDb.Vss.Configuration
{
    /// <summary>
    /// Log backup settings, the element log of <see cref="VssWriterSection" />.
    /// </summary>
    public class WriterLogSettings : ConfigurationElement, ILogSettings
    {
        [ConfigurationProperty("mediaName")]
        public string MediaName
        {
            get { return (string)base["mediaName"]; }
            set { base["mediaName"] = value; }
        }

        [ConfigurationProperty("backupBeforeSnapshot")]
        public bool BackupBeforeSnapshot
        {
            get { return (bool)base["backupBeforeSnapshot"]; }
            set { base["backupBeforeSnapshot"] = value; }
        }

        [ConfigurationProperty("backupOnBackupComplete")]
        public bool BackupOnBackupComplete
        {
            get { return (bool)base["backupOnBackupComplete"]; }
            set { base["backupOnBackupComplete"] = value; }
        }

        /// <summary>
        /// When the attribute is absent, this reads as LogTruncateMode.None.
        /// </summary>
        [ConfigurationProperty("truncateOnBackupComplete", DefaultValue = LogTruncateMode.None)]
        public LogTruncateMode TruncateOnBackupComplete
        {
            get { return (LogTruncateMode)base["truncateOnBackupComplete"]; }
            set { base["truncateOnBackupComplete"] = value; }
        }
    }
}
