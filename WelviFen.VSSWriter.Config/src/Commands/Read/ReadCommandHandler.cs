/*
 * Prints the writer settings stored for a database as tab-aligned lines, with the log settings in
 * a second block only when they are present.
 */
using System;

namespace LORSAVIA.MaxDb.Vss.Commands.Read
{
    internal class ReadCommandHandler : ConsoleCommandHandler<ReadCommand>
    {
        private readonly IWriterConfigurationServiceFactory _configurationServiceFactory;

        public ReadCommandHandler(IWriterConfigurationServiceFactory configurationServiceFactory)
        {
            _configurationServiceFactory = configurationServiceFactory;
        }

        public override void Handle(ReadCommand command)
        {
            var configurationService = _configurationServiceFactory.GetConfigurationService(command.DatabaseName);
            // ExitCode -1 becomes the process exit code, yet Main still prints the command as
            // succeeded because nothing throws.
            if (configurationService == null)
            {
                Console.WriteLine(@"no configuration found");
                command.ExitCode = -1;
                return;
            }

            var settings = configurationService.Settings;
            Console.WriteLine($"Database Name:\t\t{command.DatabaseName}");
            // When Settings is null, these values interpolate as empty strings instead of
            // throwing.
            Console.WriteLine($"Mode:\t\t\t{settings?.Mode}");
            Console.WriteLine($"Autorecovery enabled:\t{settings?.EnableAutoRecovery}");
            Console.WriteLine($"Media Name:\t\t{settings?.MediaName}");

            // After this check LogSettings is non-null, so the lines below read it directly.
            if (settings?.LogSettings == null)
            {
                return;
            }

            Console.WriteLine();
            Console.WriteLine(@"Log Settings:");
            Console.WriteLine($" - Media Name(s):\t\t{settings.LogSettings?.MediaName}");
            Console.WriteLine($" - Backup before Snapshot:\t{settings.LogSettings.BackupBeforeSnapshot}");
            Console.WriteLine($" - Backup on Complete:\t\t{settings.LogSettings.BackupOnBackupComplete}");
            Console.WriteLine($" - Truncate on Complete:\t{settings.LogSettings.TruncateOnBackupComplete}");
        }
    }
}
