/*
 * Declares a session command type with no members of its own.
 */
namespace LORSAVIA.MaxDb.Vss
{
    public class BackupShutdownCommand : SessionCommand
    {
    }
}
