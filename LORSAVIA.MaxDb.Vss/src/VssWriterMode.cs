namespace LORSAVIA.MaxDb.Vss
{
    /// <summary>
    /// Specifies MaxDB VSS Writer mode.
    /// </summary>
    public enum VssWriterMode
    {
        /// <summary>
        /// Backup without medium quota.
        /// </summary>
        Standalone
    }
}
