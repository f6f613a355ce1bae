/*
 * Loads a database's writer configuration and settings, and lists the MaxDB installations that
 * have a JDBC client. The constructor reads the settings once from GetConfiguration.
 * GetConfiguration merges writer.config from the database's data directory over
 * writerdefaults.config stored next to the configuration assembly. Installations are read from the
 * local machine registry.
 */
using Sellalor.MaxDb.Vss.Configuration;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Reflection;

namespace Sellalor.MaxDb.Vss
{
    internal class WriterConfigurationService : IWriterConfigurationService
    {
        private readonly IFileSystemService _fileSystemService;

        public WriterConfigurationService(IFileSystemService fileSystemService, string databaseName)
        {
            DatabaseName = databaseName;
            _fileSystemService = fileSystemService;
            var provider = new WriterSettingsProviderByConfiguration(GetConfiguration());
            Settings = provider.GetSettings();
        }

        public System.Configuration.Configuration GetConfiguration()
        {
            string dataPath = _fileSystemService.GetDataPath(DatabaseName);

            // If the data directory is missing, the result is null instead of a configuration, and
            // the constructor passes that null on to the settings provider.
            if (!Directory.Exists(dataPath))
            {
                return null;
            }

            // MachineConfigFilename supplies the defaults level of the configuration hierarchy, so
            // settings in writer.config override values from writerdefaults.config.
            var fileMap = new ExeConfigurationFileMap()
            {
                MachineConfigFilename = Path.Combine(Path.GetDirectoryName(Assembly.GetAssembly(typeof(VssWriterSection)).Location), "writerdefaults.config"),
                ExeConfigFilename = Path.Combine(dataPath, "writer.config")
            };

            return ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
        }

        public string DatabaseName { get; }

        /// <summary>
        /// This implementation does not provide credentials; reading the property throws.
        /// </summary>
        public Credentials WriterCredentials => throw new NotSupportedException();

        public IWriterSettings Settings { get; }

        /// <summary>
        /// This is an iterator: the registry is read only when the result is enumerated, and the
        /// keys are disposed when enumeration ends. A missing installations key gives an empty
        /// sequence.
        /// </summary>
        public IEnumerable<string> GetDatabaseInstallationsWithClients()
        {
            using (var maxdbInstallationKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\SAP\SAP DBTech\Installations"))
            {
                var installations = maxdbInstallationKey?.GetSubKeyNames();

                if (installations == null)
                {
                    yield break;
                }

                foreach (var installation in installations)
                {
                    using (var installationRegistry = maxdbInstallationKey.OpenSubKey(installation))
                    {
                        if (installationRegistry != null)
                        {
                            var description = installationRegistry.GetValue("Name")?.ToString();
                            // The subkey name is used as the installation directory, with forward
                            // slashes turned into backslashes. Only installations whose
                            // runtime\jar\sapdbc.jar exists are listed, each by its Name value,
                            // which may be null.
                            var dbClientPath = Path.Combine(installation, @"runtime\jar\sapdbc.jar").Replace("/", @"\");

                            if (File.Exists(dbClientPath))
                            {
                                yield return description;
                            }
                        }
                    }
                }
            }
        }
    }
}
