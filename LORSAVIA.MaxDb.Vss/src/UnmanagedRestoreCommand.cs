/*
 * A writer command that carries the metadata path for an unmanaged restore.
 */
namespace LORSAVIA.MaxDb.Vss
{
    public class UnmanagedRestoreCommand : WriterCommand
    {
        public string MetadataPath { get; set; }
    }
}
