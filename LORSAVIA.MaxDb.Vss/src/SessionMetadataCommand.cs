/*
 * A session command that also carries the writer components to act on.
 */
using LORSAVIA.Vss;

namespace LORSAVIA.MaxDb.Vss
{
    public class SessionMetadataCommand : SessionCommand
    {
        public IVssWriterComponents WriterComponents { get; set; }
    }
}
