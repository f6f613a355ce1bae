using System.Configuration;
using LORSAVIA.MaxDb.Dbm.Configuration;

namespace LORSAVIA.MaxDb.Vss.Configuration
{
    /// <summary>
    /// Reads and saves the writer's sections of one configuration; a null configuration (no data
    /// path) has no settings.
    /// </summary>
    public class WriterSettingsProviderByConfiguration : IWriterSettingsProvider
    {
        private readonly System.Configuration.Configuration _configuration;

        public WriterSettingsProviderByConfiguration(System.Configuration.Configuration configuration)
        {
            _configuration = configuration;
        }

        public IWriterSettings GetSettings()
        {
            return _configuration == null ? null : VssWriterSection.Get.Section(_configuration);
        }

        /// <summary>
        /// The database manager connection settings: the client library lookup and Java home.
        /// </summary>
        public DbmConnectorSection GetMaxDbSettings()
        {
            return DbmConnectorSection.Get.Section(_configuration);
        }

        /// <summary>
        /// Writes what differs from writerdefaults.config to writer.config.
        /// </summary>
        public void SaveSettings()
        {
            _configuration.Save(ConfigurationSaveMode.Modified);
        }
    }
}
