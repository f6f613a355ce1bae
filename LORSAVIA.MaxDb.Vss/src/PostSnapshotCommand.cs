/*
 * Backup metadata command adding nothing to BackupMetadataCommand beyond its constructor.
 */
namespace LORSAVIA.MaxDb.Vss
{
    public class PostSnapshotCommand : BackupMetadataCommand
    {
        public PostSnapshotCommand()
        {
        }
    }
}
