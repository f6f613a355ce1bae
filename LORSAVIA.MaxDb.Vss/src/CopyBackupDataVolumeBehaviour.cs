namespace LORSAVIA.MaxDb.Vss
{
    /// <summary>
    /// Specifies actions done when copy backup is made.
    /// </summary>
    public enum CopyBackupDataVolumeBehaviour
    {
        /// <summary>
        /// Copy backup should be done normally.
        /// </summary>
        Default,

        /// <summary>
        /// Copy backup should be disabled. Backup ID is not commited for copy backup and no data are written.
        /// </summary>
        DisableBackup,

        /// <summary>
        /// Copy backup should be canceled afrer creating snapshot.
        /// </summary>
        CancelAfterSnapshot,

        /// <summary>
        /// Data volumes are not copied.
        /// </summary>
        None,

        /// <summary>
        /// Data volumes are copied to the backup medium.
        /// </summary>
        BackupMedium,

        /// <summary>
        /// Only the snapshot of the file devices is kept; the external backup is cancelled after the snapshot.
        /// </summary>
        Sync,

        /// <summary>
        /// Data volumes are snapshot and the database manages the backup, except for differential backups.
        /// </summary>
        SnapshotAndDatabaseManaged
    }
}
