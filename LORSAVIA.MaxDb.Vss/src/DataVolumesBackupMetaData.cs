/*
 * Metadata for a data-volume backup, stored as JSON. FromJson deserializes it and then fills in
 * what older JSON lacks: a top-level SnapshotBackup flag, caught as extension data, is moved into
 * Options, and an empty media name or database name is taken from the writer configuration.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LORSAVIA.MaxDb.Vss
{
    public class DataVolumesBackupMetaData
    {
        /// <summary>
        /// Json.NET stores here every JSON property that matches no member, which is how the flag
        /// from older files reaches AfterDeserialized.
        /// </summary>
        [JsonExtensionData]
        private IDictionary<string, JToken> additionalData;
        private DataVolumesBackupMetaDataOptions options;
        private DataVolumeInfo[] volumes;
        private string databaseName;

        public DataVolumesBackupMetaData()
        {
            // Options starts as a new instance, so JSON without an Options property still leaves
            // it non-null when AfterDeserialized writes to it.
            Options = new DataVolumesBackupMetaDataOptions();
        }

        public DataVolumesBackupMetaDataOptions Options {
            get { return options; }
            set { options = value; }
        }
        public DataVolumeInfo[] Volumes {
            get { return volumes; }
            set { volumes = value; }
        }
        public string DatabaseName {
            get { return databaseName; }
            set { databaseName = value; }
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static DataVolumesBackupMetaData FromJson(string json, IWriterConfigurationService configurationService)
        {
            var metaData = JsonConvert.DeserializeObject<DataVolumesBackupMetaData>(json);
            metaData.AfterDeserialized(configurationService);
            return metaData;
        }

        private void AfterDeserialized(IWriterConfigurationService configurationService)
        {
            if ((additionalData != null) && (additionalData.Count > 0)) {
                //Check old version backups
                if (additionalData.ContainsKey("SnapshotBackup")) {
                    // The cast converts the JToken to bool and throws if the stored value is not a
                    // boolean.
                    Options.SnapshotBackup = (bool) additionalData["SnapshotBackup"];
                }
            }

            //Migration of old versions
            if (string.IsNullOrWhiteSpace(Options.MediaName)) {
                // Values that are only whitespace count as missing and are replaced too.
                Options.MediaName = configurationService.Settings.MediaName;
            }
            if (string.IsNullOrWhiteSpace(DatabaseName)) {
                DatabaseName = configurationService.DatabaseName;
            }
        }
    }

}
