namespace LORSAVIA.MaxDb.Vss
{
    /// <summary>
    /// Represents writer settings.
    /// </summary>
    public interface IWriterSettings
    {
        /// <summary>
        /// Gets or sets MaxDB VSS Writer mode.
        /// </summary>
        VssWriterMode Mode { get; set; }

        /// <summary>
        /// Gets or sets media name where data should be written.
        /// </summary>
        string MediaName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether auto recovery is enabled.
        /// </summary>
        bool EnableAutoRecovery { get; set; }

        /// <summary>
        /// Gets or sets the copy backup data volume behaviour.
        /// </summary>
        CopyBackupDataVolumeBehaviour CopyBackupDataVolumeBehaviour { get; set; }

        /// <summary>
        /// Gets settings related to log backups.
        /// </summary>
        ILogSettings LogSettings { get; }
    }
}
