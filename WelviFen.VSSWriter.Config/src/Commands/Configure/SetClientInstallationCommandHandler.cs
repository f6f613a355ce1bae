/*
 * Stores which MaxDB installation the client library lookup uses for one database, or resets that
 * lookup. It edits the ClientLookup list in the MaxDB settings taken from a
 * WriterSettingsProviderByConfiguration and persists the change with SaveSettings on the same
 * provider.
 */
using System;
using System.Linq;
using LORSAVIA.MaxDb.Vss.Commands.Configure;
using LORSAVIA.MaxDb.Vss.Configuration;
using LORSAVIA.Maxdb.Vss.Standalone;

namespace LORSAVIA.MaxDb.Vss.Commands.Configure
{
    internal class SetClientInstallationCommandHandler : ConsoleCommandHandler<SetClientInstallationCommand>
    {
        private readonly IWriterConfigurationServiceFactory _configurationServiceFactory;

        public SetClientInstallationCommandHandler(IWriterConfigurationServiceFactory configurationServiceFactory)
        {
            _configurationServiceFactory = configurationServiceFactory;
        }

        public override void Handle(SetClientInstallationCommand command)
        {
            var configService = _configurationServiceFactory.GetConfigurationService(command.DatabaseName);
            if (configService == null)
            {
                Console.WriteLine("no configuration found");
                command.ExitCode = -1;
                return;
            }

            var settingsProvider = new WriterSettingsProviderByConfiguration(configService.GetConfiguration());
            var clientLookupConfig = settingsProvider.GetMaxDbSettings();
            var installations = configService.GetDatabaseInstallationsWithClients();

            // An empty or whitespace name clears every lookup entry and saves, so no installation
            // is named explicitly.
            if (string.IsNullOrWhiteSpace(command.InstallationName))
            {
                clientLookupConfig.ClientLookup.Clear();
                settingsProvider.SaveSettings();
                Console.WriteLine("Client library lookup has been reset to default.");
                return;
            }
            // A non-empty name must match an entry among the installations with clients; otherwise
            // nothing is saved and the exception points to the prompt mode.
            if (!installations.Contains(command.InstallationName))
            {
                throw new Exception(string.Format("installation '{0}' not found. Execute command without -i argument for query mode.", command.InstallationName));
            }
            // Clearing before adding leaves exactly one lookup entry: the named installation.
            clientLookupConfig.ClientLookup.Clear();
            clientLookupConfig.ClientLookup.Add(new InstallationNameDbClientLibLookupExtensionElement {Name = command.InstallationName});

            settingsProvider.SaveSettings();
            Console.WriteLine(string.Format("Configured changed - client lookup will use installation '{0}'.", command.InstallationName));
        }
    }
}
