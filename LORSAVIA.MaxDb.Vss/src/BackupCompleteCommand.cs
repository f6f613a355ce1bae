/*
 * Declares a backup metadata command type with no members of its own.
 */
namespace LORSAVIA.MaxDb.Vss
{
    public class BackupCompleteCommand : BackupMetadataCommand
    {
    }
}
