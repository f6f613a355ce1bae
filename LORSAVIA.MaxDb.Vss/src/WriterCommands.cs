namespace LORSAVIA.MaxDb.Vss
{
    /// <summary>
    /// Enumerates all commands to MaxDB VSS Instance Writer.
    /// </summary>
    public enum WriterCommands
    {
        /// <summary>
        /// IDENTIFY is used by the requestor to communicate the backup document to backint. The list of backups to be restored is returned by backint.
        /// </summary>
        Identify
    }
}
