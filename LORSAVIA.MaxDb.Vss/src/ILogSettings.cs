namespace LORSAVIA.MaxDb.Vss
{
    /// <summary>
    /// Contains settings related to log backups.
    /// </summary>
    public interface ILogSettings
    {
        /// <summary>
        /// Gets or set media name where log backups should be written.
        /// </summary>
        string MediaName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether logs are backed up before snapshot.
        /// </summary>
        bool BackupBeforeSnapshot { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether logs are backed up on backup complete event.
        /// </summary>
        bool BackupOnBackupComplete { get; set; }

        /// <summary>
        /// Gets or sets log truncation mode.
        /// </summary>
        LogTruncateMode TruncateOnBackupComplete { get; set; }
    }
}
