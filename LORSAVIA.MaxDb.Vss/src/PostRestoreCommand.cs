/*
 * Session command for the post-restore step, carrying an IVssWriterComponents object in a settable
 * property.
 */
using LORSAVIA.Vss;

namespace LORSAVIA.MaxDb.Vss
{
    public class PostRestoreCommand : SessionCommand
    {
        private IVssWriterComponents writerComponents;

        public PostRestoreCommand()
        {
        }

        public IVssWriterComponents WriterComponents {
            get { return writerComponents; }
            set { writerComponents = value; }
        }
    }
}
