namespace LORSAVIA.MaxDb.Vss
{
    /// <summary>
    /// 	<para>Specifies mode of log truncation at backup complete event.</para>
    /// </summary>
    public enum LogTruncateMode
    {
        /// <summary>
        /// 	<para>Log is not truncated on backup complete event.</para>
        /// </summary>
        Disabled,

        /// <summary>
        /// 	<para>Log is truncated only on backup complete event after full backup.</para>
        /// </summary>
        FullBackup,

        /// <summary>
        /// 	<para>The same as <see cref="FullBackup"/>.</para>
        /// </summary>
        FullBackupOnly = FullBackup,

        /// <summary>
        /// 	<para>Log is truncated on backup complete event after both, full and incremental backup.</para>
        /// </summary>
        Always,

        /// <summary>
        /// 	<para>Local log files are not cleared on backup complete event.</para>
        /// </summary>
        None,

        /// <summary>
        /// 	<para>Log is truncated after a snapshot backup.</para>
        /// </summary>
        Snapshot
    }
}
