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
        CancelAfterSnapshot
    }
}
