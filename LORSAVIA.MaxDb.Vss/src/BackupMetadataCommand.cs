namespace LORSAVIA.MaxDb.Vss
{
    /// <summary>
    /// A backup session command that carries the writer components of the backup.
    /// </summary>
    public class BackupMetadataCommand : SessionMetadataCommand
    {
    }
}
