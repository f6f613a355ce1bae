/*
 * Session command for the pre-restore step, carrying an IVssWriterComponents object in a settable
 * property.
 */
using LORSAVIA.Vss;

namespace LORSAVIA.MaxDb.Vss
{
    public class PreRestoreCommand : SessionCommand
    {
        private IVssWriterComponents writerComponents;
        public PreRestoreCommand()
        {
        }
        public IVssWriterComponents WriterComponents {
            get { return writerComponents; }
            set { writerComponents = value; }
        }
    }
}
