/*
 * Creates and opens administration connections to local databases. A named database gets a
 * JNI-backed client when its writer configuration asks for the JDBC driver, and the Java bridge is
 * set up once per process; otherwise it gets a socket client. The client is connected and logged
 * on before it is returned. The root connection is socket-based and is only connected, with no
 * logon.
 */
using Common.Logging;
using Sellalor.Maxdb.Vss.Standalone;
using Sellalor.MaxDb.Dbm;
using Sellalor.MaxDb.Dbm.Jni;
using System;
using System.IO;
using System.Security;
using System.Threading.Tasks;

namespace Sellalor.MaxDb.Vss
{
    internal class DbAdminClientFactory : IDbAdminClientFactory
    {
        /// <summary>
        /// This flag is process-wide: only the first JDBC connection sets up the bridge, and later
        /// calls skip setup, even for other databases.
        /// </summary>
        private static bool _bridgeInitialized;
        private readonly IWriterConfigurationServiceFactory _configurationServiceFactory;
        private readonly ILog _log;

        public DbAdminClientFactory(ILogManager logManager, IWriterConfigurationServiceFactory configurationServiceFactory)
        {
            _log = logManager.GetLogger(typeof(DbAdminClientFactory));
            _configurationServiceFactory = configurationServiceFactory;
        }

        public async Task<IDbAdminClient> CreateDbConnectionAsync(string dbname, string username, SecureString password)
        {
            IDbAdminClient client = null;

            var configurationService = _configurationServiceFactory.GetConfigurationService(dbname);

            // A missing configuration service or missing settings counts as false and leads to the
            // socket client.
            if (configurationService?.Settings?.UseJdbcDriver == true)
            {
                if (!_bridgeInitialized)
                {
                    // These statics are assigned only during the first setup, so the first
                    // database that takes the JDBC path decides their values.
                    DatabaseNameDbClientLibLookupExtensionElement.DefaultDatabaseName = configurationService.DatabaseName;
                    RegistryBasedDbClientLibLookupExtensionElement.Log = _log;

                    var bridge = new JavaBridgeSetupByConfiguration(configurationService.GetConfiguration())
                    {
                        JavaHome = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "jre-x64")
                    };

                    // If no client library is found, setup aborts before the flag is set, so the
                    // next call tries setup again.
                    if (bridge.DbClientPath == null)
                    {
                        _log.Fatal("Failed to find Maxdb JDBC client library. Make sure that the MaxDB installation contains the JDBC client.");
                        throw new InvalidOperationException("Failed to find Maxdb JDBC client library");
                    }

                    JavaDbmBridge.Setup(bridge);
                }

                _bridgeInitialized = true;

                client = JniDbAdminClientFactory.CreateDbConnection("localhost", dbname);
            }

            // This branch is also taken when the JNI factory returns null, which makes the socket
            // client the fallback.
            if (client == null)
            {
                client = SocketDbAdminClientFactory.CreateDbConnection("localhost", dbname);
            }

            // Connecting must come before logon; the caller owns and must dispose the returned
            // client, and one that failed is released here.
            try
            {
                await client.ConnectAsync().ConfigureAwait(false);
                await client.LogonAsync(username, password).ConfigureAwait(false);
            }
            catch
            {
                client.Dispose();
                throw;
            }

            return client;
        }

        public async Task<IDbAdminClient> CreateDbRootConnectionAsync()
        {
            // The root connection is only connected; a failed connect disposes the client and
            // rethrows.
            var client = SocketDbAdminClientFactory.CreateDbRootConnection("localhost", "");
            try
            {
                await client.ConnectAsync().ConfigureAwait(false);
            }
            catch
            {
                client.Dispose();
                throw;
            }
            return client;
        }
    }
}
