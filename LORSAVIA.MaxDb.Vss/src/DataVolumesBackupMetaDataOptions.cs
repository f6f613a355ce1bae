/*
 * Options of a data-volume backup: whether it was a snapshot backup, and the media name, which
 * default to false and null.
 */
namespace LORSAVIA.MaxDb.Vss
{
    public class DataVolumesBackupMetaDataOptions
    {
        private bool snapshotBackup;
        private string mediaName;

        public DataVolumesBackupMetaDataOptions()
        {
        }


        public bool SnapshotBackup {
            get { return snapshotBackup; }
            set { snapshotBackup = value; }
        }

        public string MediaName {
            get { return mediaName; }
            set { mediaName = value; }
        }
    }
}
