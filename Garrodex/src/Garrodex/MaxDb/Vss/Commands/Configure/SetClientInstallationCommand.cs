/*
 * Defines the command that carries the client installation name from the -i argument, and the
 * handler that writes it into the writer configuration. An empty or whitespace name clears the
 * client lookup and turns off the JDBC driver. Any other name must be one of the installations
 * that have a client, and a Java runtime must be found. The lookup is then replaced with that
 * single installation and JDBC is turned on, and the settings are saved.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CommandLineParser.Arguments;
using Garrodex.MaxDb.Dbm.Configuration;
using Garrodex.MaxDb.Dbm.Jni;
using Garrodex.MaxDb.Vss.Configuration;
using Garrodex.Maxdb.Vss.Standalone;
using LORSAVIA.Configuration;

namespace Garrodex.MaxDb.Vss.Commands.Configure
{
    internal class SetClientInstallationCommand : ConsoleCommand
    {

        [ValueArgument(typeof(string), 'i', "installation", Description = "Name of MaxDB Installation for database client")]

        public string InstallationName { get; set; }
    }

    internal class SetClientInstallationCommandHandler: ConsoleCommandHandler<SetClientInstallationCommand>
    {
        private readonly IWriterConfigurationServiceFactory _configurationServiceFactory;


        public SetClientInstallationCommandHandler(IWriterConfigurationServiceFactory configurationServiceFactory)
        {
            _configurationServiceFactory = configurationServiceFactory;
        }

        public override Task HandleAsync(SetClientInstallationCommand command)
        {
            var configService = _configurationServiceFactory.GetConfigurationService(command.DatabaseName);
            if (configService == null)
            {
                Console.WriteLine("no configuration found");
                command.ExitCode = -1;
                return Task.CompletedTask;
            }
            // The MaxDB settings and general settings below come from this provider, are changed
            // in place, and are written out by its SaveSettings.
            var writerSettingsProvider = new WriterSettingsProviderByConfiguration(configService.GetConfiguration());

            var dbmConfig = writerSettingsProvider.GetMaxDbSettings();
            var settings = writerSettingsProvider.GetSettings();

            var dbmInstallations = configService.GetDatabaseInstallationsWithClients();

            // Whitespace also counts as empty, which covers the empty string the selection prompt
            // passes for "use default".
            if (string.IsNullOrWhiteSpace(command.InstallationName))
            {
                dbmConfig.ClientLookup.Clear();
                settings.UseJdbcDriver = false;
                writerSettingsProvider.SaveSettings();
                Console.WriteLine("Client library lookup has been reset to default.");
                return Task.CompletedTask;

            }
            // Contains uses default string equality, so the name must match a listed installation
            // exactly, including case.
            if(!dbmInstallations.Contains(command.InstallationName))
            {
                throw new Exception($"installation '{command.InstallationName}' not found. Execute command without -i argument for query mode.");
            }

            // Checked before any change is made, so a missing Java runtime leaves the saved
            // configuration as it was.
            var javaInstallationPath = JavaBridgeSetup.GetJavaInstallationPath();
            if (string.IsNullOrWhiteSpace(javaInstallationPath))
                throw new Exception("Java Runtime not found. Please install a 64-Bit Java Runtime.");
            System.Diagnostics.Trace.WriteLine("found java installation at '" + javaInstallationPath);


            // Cleared first so the lookup holds only the chosen installation and never an earlier
            // entry.
            dbmConfig.ClientLookup.Clear();
            dbmConfig.ClientLookup.Add(new InstallationNameDbClientLibLookupExtensionElement{Name = command.InstallationName});
            settings.UseJdbcDriver = true;
            writerSettingsProvider.SaveSettings();

            Console.WriteLine($"Configured changed - client lookup will use installation '{command.InstallationName}'.");

            return Task.CompletedTask;


        }
    }
}
