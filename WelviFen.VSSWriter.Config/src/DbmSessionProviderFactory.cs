/*
 * Creates authenticated DBM session providers for localhost, first setting up the process-wide
 * Java bridge from the database's writer configuration. The static flag makes that setup happen
 * once per process, across all instances. A failed setup leaves the flag false, so the next call
 * tries again.
 */
using System;
using System.IO;
using System.Security;
using Common.Logging;
using LORSAVIA.MaxDb.Dbm;

namespace LORSAVIA.MaxDb.Vss
{
    internal class DbmSessionProviderFactory : IDbmSessionProviderFactory
    {
        private static bool _bridgeInitialized;
        private readonly IWriterConfigurationServiceFactory _configurationServiceFactory;
        private readonly ILog _log;

        public DbmSessionProviderFactory(
            ILogManager logManager,
            IWriterConfigurationServiceFactory configurationServiceFactory
        )
        {
            _log = logManager.GetLogger(typeof(DbmSessionProviderFactory));
            _configurationServiceFactory = configurationServiceFactory;
        }

        public IAuthenticatedDbmSessionProvider CreateDbmSessionProvider(string dbname, string username, SecureString password)
        {
            if (!_bridgeInitialized)
            {
                var configurationService = _configurationServiceFactory.GetConfigurationService(dbname);
                if (configurationService != null)
                {
                    // These static lookup settings are assigned before the configuration is read
                    // and the bridge is set up.
                    LORSAVIA.Maxdb.Vss.Standalone.DatabaseNameDbClientLibLookupExtensionElement.DefaultDatabaseName =
                        configurationService.DatabaseName;
                    LORSAVIA.Maxdb.Vss.Standalone.RegistryBasedDbClientLibLookupExtensionElement.Log = _log;

                    var configuration = configurationService.GetConfiguration();
                    JavaBridgeSetupByConfiguration javaBridgeConfig = new JavaBridgeSetupByConfiguration(configuration);

                    // The Java runtime is expected in a jre-x64 folder under the application's
                    // base directory.
                    javaBridgeConfig.JavaHome = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "jre-x64");
                    // Throwing here skips Setup and leaves the flag unset.
                    if (javaBridgeConfig.DbClientPath == null)
                    {
                        _log.Fatal("Failed to find Maxdb JDBC client library. Make sure that the MaxDB installation contains the JDBC client.");
                        throw new InvalidOperationException("Failed to find Maxdb JDBC client library");
                    }

                    JavaDbmBridge.Setup(javaBridgeConfig);
                    _bridgeInitialized = true;
                }
            }

            // The provider is created whether or not the bridge was set up on this call, and
            // always for localhost.
            return new AuthenticatedDbmSessionManager("localhost", dbname, username, password);
        }
    }
}
