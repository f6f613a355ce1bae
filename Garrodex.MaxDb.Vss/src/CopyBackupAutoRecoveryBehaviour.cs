/*
 * Two-state choice whose zero default, the value when unset, is Disabled.
 */
namespace Garrodex.MaxDb.Vss
{
    public enum CopyBackupAutoRecoveryBehaviour
    {
        Disabled,
        Enabled
    }
}
