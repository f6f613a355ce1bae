/*
 * Writer command tagged for the Identify step, carrying an IVssCreateWriterMetadata object in a
 * settable property.
 */
using LORSAVIA.Vss;

namespace LORSAVIA.MaxDb.Vss
{
    [WriterCommand(WriterCommands.Identify)]
    public class IdentifyCommand : WriterCommand
    {
        private IVssCreateWriterMetadata metadata;

        public IdentifyCommand()
        {
        }

        public IVssCreateWriterMetadata Metadata {
            get { return metadata; }
            set { metadata = value; }
        }
    }
}
