/*
 * Three options, with Default as the zero value a new field holds.
 */
namespace Garrodex.MaxDb.Vss
{
    public enum CopyBackupDataVolumeBehaviour
    {
        Default,
        DisableBackup,
        CancelAfterSnapshot
    }
}
