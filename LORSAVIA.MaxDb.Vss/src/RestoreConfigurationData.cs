/*
 * Holds the path of the data volume metadata used for a restore, and converts it to and from JSON
 * with Json.NET's default settings.
 */
using Newtonsoft.Json;

namespace LORSAVIA.MaxDb.Vss
{
    public class RestoreConfigurationData
    {
        private string dataVolumeMetadataPath;

        public RestoreConfigurationData()
        {
        }

        public string DataVolumeMetadataPath {
            get { return dataVolumeMetadataPath; }
            set { dataVolumeMetadataPath = value; }
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static RestoreConfigurationData FromJson(string json)
        {
            // Unknown JSON properties are ignored, and the JSON text null yields a null result.
            return JsonConvert.DeserializeObject<RestoreConfigurationData>(json);
        }
    }
}
