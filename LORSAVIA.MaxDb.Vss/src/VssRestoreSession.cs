using System.Linq;

namespace LORSAVIA.MaxDb.Vss
{
    /// <summary>
    /// Represents the state of a restore.
    /// </summary>
    public class VssRestoreSession
    {
        #region Inherited from ClientOptions

        /// <summary>
        /// Gets or sets a value indicating whether the command is executed for writer components.
        /// </summary>
        public bool ComponentMode { get; set; }
        #endregion

        /// <summary>
        /// Gets or sets data volumes metadata.
        /// </summary>
        public DataVolumesBackupMetaData DataVolumesMetadata { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether data volume backup should be made.
        /// </summary>
        public bool DataVolumeBackup { get; set; }
    }
}
