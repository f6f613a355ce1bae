/*
 * Reads one database's writer configuration from its data path, layered over defaults stored next
 * to the configuration assembly. It exposes the parsed settings, the stored writer credentials,
 * and the registry-listed installations whose client jar exists. Settings are read once, in the
 * constructor; GetConfiguration and WriterCredentials read from disk on every call.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Reflection;
using LORSAVIA.MaxDb.Vss.Configuration;

namespace LORSAVIA.MaxDb.Vss
{
    internal class WriterConfigurationService : IWriterConfigurationService
    {
        private readonly IFileSystemService _fileSystemService;

        public WriterConfigurationService(IFileSystemService fileSystemService, string databaseName)
        {
            DatabaseName = databaseName;
            _fileSystemService = fileSystemService;
            // Settings are parsed here, so constructing the service reads writer.config at once;
            // GetConfiguration needs DatabaseName and the file system service, which is why both
            // are assigned first.
            var settingsProvider = new WriterSettingsProviderByConfiguration(GetConfiguration());
            Settings = settingsProvider.GetSettings();
        }

        public System.Configuration.Configuration GetConfiguration()
        {
            var dataPath = _fileSystemService.GetDataPath(DatabaseName);
            // A missing data directory yields null instead of a configuration.
            if (!Directory.Exists(dataPath))
            {
                return null;
            }

            var directoryName = Path.GetDirectoryName(Assembly.GetAssembly(typeof(VssWriterSection)).Location);

            // The defaults file is mapped as the machine-level file, so values in writer.config
            // override it.
            return ConfigurationManager.OpenMappedExeConfiguration(
                new ExeConfigurationFileMap
                {
                    MachineConfigFilename = Path.Combine(directoryName, "writerdefaults.config"),
                    ExeConfigFilename = Path.Combine(dataPath, "writer.config")
                }, ConfigurationUserLevel.None);
        }

        public string DatabaseName { get; }

        public IWriterSettings Settings { get; }

        /// <summary>
        /// Read on each call from the credentials the configuration tool saved in the data path;
        /// null while none are saved.
        /// </summary>
        public Credentials WriterCredentials
        {
            get
            {
                var dataPath = _fileSystemService.GetDataPath(DatabaseName);
                return File.Exists(Path.Combine(dataPath, "LiveViewSettings.Sec.xml")) ? new CredentialsSerializer(dataPath).Deserialize() : null;
            }
        }

        public IEnumerable<string> GetDatabaseInstallationsWithClients()
        {
            // Because this is an iterator, nothing is read until enumeration starts, and the key
            // is disposed when enumeration ends or the enumerator is disposed.
            using (var maxdbInstallationKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\SAP\SAP DBTech\Installations"))
            {
                var subKeyNames = maxdbInstallationKey?.GetSubKeyNames();
                // A missing installations key gives an empty sequence.
                if (subKeyNames == null)
                {
                    yield break;
                }
                foreach (var keyName in subKeyNames)
                {
                    using (var installationRegistry = maxdbInstallationKey.OpenSubKey(keyName))
                    {
                        if (null == installationRegistry)
                        {
                            continue;
                        }

                        // The Name value may be absent, in which case null is yielded.
                        var name = installationRegistry.GetValue(@"Name")?.ToString();
                        var pathToJdbcClasses = Path.Combine(keyName, "runtime\\jar\\sapdbc.jar").Replace(@"/", @"\");
                        if (File.Exists(pathToJdbcClasses))
                        {
                            yield return name;
                        }
                    }
                }
            }
        }
    }
}
