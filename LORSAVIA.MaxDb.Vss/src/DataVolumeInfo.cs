using Newtonsoft.Json;

namespace LORSAVIA.MaxDb.Vss
{
    /// <summary>
    /// One data volume entry in the backup metadata. Newtonsoft.Json serializes it through its
    /// public properties.
    /// </summary>
    public class DataVolumeInfo
    {
        private uint number;
        private char type;
        private uint size;
        private string path;

        public DataVolumeInfo()
        {
        }

        /// <summary>
        ///     The number of the volume. For a new volume during an incremental backup, the number is increased by one. If
        ///     data volumes have been deleted, gaps can occur in the numbering.
        /// </summary>
        public uint Number {
            get { return number; }
            set { number = value; }
        }
        /// <summary>
        ///     Describes whether the backup contains all existing pages (f = full) or only those that have been changed (i =
        ///     incremental).
        /// </summary>
        public char Type {
            get { return type; }
            set { type = value; }
        }
        /// <summary>
        ///     Describes the size of the data volume in MB rounded up to the next full MB value.
        /// </summary>
        public uint Size {
            get { return size; }
            set { size = value; }
        }
        /// <summary>
        ///     Path of the storage location where the backup is or will be configured, configured for DATA only.
        /// </summary>
        public string Path {
            get { return path; }
            set { path = value; }
        }
    }
}
