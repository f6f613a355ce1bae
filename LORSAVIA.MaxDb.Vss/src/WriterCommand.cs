/*
 * Base type for commands, holding the instance writer they are aimed at.
 */
namespace LORSAVIA.MaxDb.Vss
{
    public abstract class WriterCommand
    {
        public IInstanceVssWriter Writer { get; set; }
    }
}
