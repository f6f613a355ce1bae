/*
 * Prints the writer configuration and license status for the command's database as tab-aligned
 * lines. Without a configuration it prints a message and sets exit code -1. The license is loaded
 * and validated on every call, while missing settings print empty values, and a missing
 * LogSettings ends the output after the media name.
 */
using System;
using System.Threading.Tasks;

namespace Garrodex.MaxDb.Vss.Commands.Read
{
    internal class ReadCommandHandler : ConsoleCommandHandler<ReadCommand>
    {
        private readonly IWriterConfigurationServiceFactory _configurationServiceFactory;
        private readonly ILicenseService _licenseService;

        public ReadCommandHandler(IWriterConfigurationServiceFactory configurationServiceFactory,
            ILicenseService licenseService)
        {
            _configurationServiceFactory = configurationServiceFactory;
            _licenseService = licenseService;
        }
        
        public override Task HandleAsync(ReadCommand command)
        {
            var configService = _configurationServiceFactory.GetConfigurationService(command.DatabaseName);
            if (configService == null)
            {
                Console.WriteLine("no configuration found");
                command.ExitCode = -1;
                return Task.CompletedTask;
            }

            // The license is fetched before settings are read and is dereferenced directly below.
            var license = _licenseService.GetLicense(command.DatabaseName);


            var settings = configService.Settings;


            Console.WriteLine("Database Name:\t\t" + command.DatabaseName);
            Console.WriteLine($"Mode:\t\t\t{settings?.Mode}");
            // The validation state is printed through its string form, e.g. Valid or Expired.
            Console.WriteLine("License Status:\t\t" + _licenseService.ValidateLicense(license, command.DatabaseName));

            // Version, expiration and identifier are each printed only when the license reports
            // having them.
            if(license.HasVersion) 
                Console.WriteLine("Licensed Version:\t" + license.Version);
            if (license.HasExpirationDate)
                Console.WriteLine("License Expiration:\t" + license.ExpirationDate.ToShortDateString());
            if(license.HasIdentifier)
                Console.WriteLine("License Identifier:\t\t" + license.Identifier);

            Console.WriteLine($"Autorecovery enabled:\t{settings?.EnableAutoRecovery}");
            Console.WriteLine("Media Name:\t\t" + settings?.MediaName);

            // Stops after the general settings when either Settings or its LogSettings is null.
            if (settings?.LogSettings == null)
                return Task.CompletedTask;

            Console.WriteLine();
            Console.WriteLine("Log Settings:");
            Console.WriteLine(" - Media Name(s):\t\t" + settings.LogSettings?.MediaName);
            Console.WriteLine($" - Backup before Snapshot:\t{settings.LogSettings.BackupBeforeSnapshot}");
            Console.WriteLine($" - Backup on Complete:\t\t{settings.LogSettings.BackupOnBackupComplete}");
            Console.WriteLine($" - Truncate on Complete:\t{settings.LogSettings.TruncateOnBackupComplete}");

            return Task.CompletedTask;
        }
    }
}
