/*
 * Stores in the writer configuration which MaxDB installation supplies the database client
 * library. An empty name clears the client lookup and turns off the JDBC driver. A given name must
 * be in the configuration's list of installations with clients, and a Java runtime must be found.
 * The lookup is then replaced by that single installation and the JDBC driver is turned on. Both
 * paths save through one settings provider, so the changes to maxDbSettings and writerSettings are
 * written together.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Sellalor.MaxDb.Dbm.Jni;
using Sellalor.Maxdb.Vss.Standalone;
using Sellalor.MaxDb.Dbm.Configuration;
using Sellalor.MaxDb.Vss.Configuration;

namespace Sellalor.MaxDb.Vss.Commands.Configure
{
    internal class SetClientInstallationCommandHandler : ConsoleCommandHandler<SetClientInstallationCommand>
    {
        private readonly IWriterConfigurationServiceFactory _configurationServiceFactory;

        public SetClientInstallationCommandHandler(
            IWriterConfigurationServiceFactory configurationServiceFactory)
        {
            _configurationServiceFactory = configurationServiceFactory;
        }

        public override Task HandleAsync(SetClientInstallationCommand command)
        {
            var configService = _configurationServiceFactory.GetConfigurationService(command.DatabaseName);
            // With no configuration nothing is changed and the exit code is set to -1, which the
            // base handler keeps.
            if (configService == null)
            {
                Console.WriteLine("no configuration found");
                command.ExitCode = -1;
                return Task.CompletedTask;
            }

            var settingsProvider = new WriterSettingsProviderByConfiguration(configService.GetConfiguration());
            var maxDbSettings = settingsProvider.GetMaxDbSettings();
            var writerSettings = settingsProvider.GetSettings();

            var installations = configService.GetDatabaseInstallationsWithClients();

            if (string.IsNullOrWhiteSpace(command.InstallationName))
            {
                maxDbSettings.ClientLookup.Clear();
                writerSettings.UseJdbcDriver = false;
                
                settingsProvider.SaveSettings();
                Console.WriteLine("Client library lookup has been reset to default.");

                return Task.CompletedTask;
            }

            // This is an exact string match. The prompting decorator upper-cases a typed name only
            // when that upper-cased form is listed.
            if (!installations.Contains(command.InstallationName))
            {
                throw new Exception("installation '" + command.InstallationName +
                                    "' not found. Execute command without -i argument for query mode.");
            }

            var javaInstallationPath = JavaBridgeSetup.GetJavaInstallationPath();

            // The Java check runs before any setting is changed, so a failure leaves the stored
            // lookup as it was.
            if (string.IsNullOrWhiteSpace(javaInstallationPath))
            {
                throw new Exception("Java Runtime not found. Please install a 64-Bit Java Runtime.");
            }
            System.Diagnostics.Trace.WriteLine("found java installation at '" + javaInstallationPath);
            
            // Clearing first leaves exactly one lookup entry: the named installation.
            maxDbSettings.ClientLookup.Clear();
            maxDbSettings.ClientLookup.Add(new InstallationNameDbClientLibLookupExtensionElement
            {
                Name = command.InstallationName
            });
            writerSettings.UseJdbcDriver = true;
            
            settingsProvider.SaveSettings();

            Console.WriteLine("Configured changed - client lookup will use installation '" +
                              command.InstallationName + "'.");
            return Task.CompletedTask;
        }
    }
}
