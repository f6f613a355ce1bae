/*
 * Session command adding nothing to SessionCommand beyond its constructor.
 */
namespace LORSAVIA.MaxDb.Vss
{
    public class PrepareSnapshotCommand : SessionCommand
    {
        public PrepareSnapshotCommand()
        {
        }
    }
}
