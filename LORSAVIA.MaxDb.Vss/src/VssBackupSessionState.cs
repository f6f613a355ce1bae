namespace LORSAVIA.MaxDb.Vss
{
    /// <summary>
    /// Represents a state of the BackupComponents.
    /// </summary>
    public enum VssBackupSessionState
    {
        /// <summary>
        /// New state and no SapBackupSettings are set.
        /// </summary>
        New,

        /// <summary>
        /// Specifies BackupComplete phase or equivalent operation or can be used when no backup operation is performed.
        /// </summary>
        BackupStarted,

        /// <summary>
        /// 	<para>Specifies preparation for backup was done and thawing has to be made.</para>
        /// </summary>
        Prepared,

        /// <summary>
        /// Specifies backup is done and no thawing has to be made.
        /// </summary>
        BackupComplete,

        /// <summary>
        /// The snapshot is prepared: log backups before the snapshot are done and the external data backup is started.
        /// </summary>
        SnapshotPrepared
    }
}
