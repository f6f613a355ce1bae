/*
 * Installs a license file for a database's writer. It needs a writer configuration, fills in and
 * saves the instance name first, then reads and validates the license. When activation is required
 * it keeps a copy of the given file as customer_license.lic, requests online activation, writes
 * the returned license to a temporary file and validates again. Only a Valid state is accepted;
 * the file is then copied to license.lic in the data path, the temporary file removed and any
 * expiration date printed.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Garrodex.MaxDb.Vss.Configuration;

namespace Garrodex.MaxDb.Vss.Commands.Licensing
{
    internal class InstallLicenseCommandHandler : ConsoleCommandHandler<InstallLicenseCommand>
    {
        private readonly ILicenseService _licenseService;
        private readonly IFileSystemService _fileSystemService;
        private readonly IWriterConfigurationServiceFactory _configurationServiceFactory;

        public InstallLicenseCommandHandler(ILicenseService licenseService,
            IFileSystemService fileSystemService, IWriterConfigurationServiceFactory configurationServiceFactory
        )
        {
            _licenseService = licenseService;
            _fileSystemService = fileSystemService;
            _configurationServiceFactory = configurationServiceFactory;
        }

        public override async Task HandleAsync(InstallLicenseCommand command)
        {
            // Without a configuration the handler stops with exit code -1 before touching any
            // license file.
            var configService = _configurationServiceFactory.GetConfigurationService(command.DatabaseName);
            if (configService == null)
            {
                Console.WriteLine("no configuration found");
                command.ExitCode = -1;
                return;
            }

            var configProvider = new WriterSettingsProviderByConfiguration(configService.GetConfiguration());
            var settings = configProvider.GetSettings();

            //prepare Instance Name before activation is needed
            if (string.IsNullOrWhiteSpace(settings.InstanceName))
            {
                // Default instance name is machine name and database name joined by an underscore,
                // e.g. machine HOST1 and database MYDB give HOST1_MYDB.
                settings.InstanceName = Environment.MachineName + "_" + command.DatabaseName;
            }

            // In batch mode the stored or default name is used without asking.
            if (!command.BatchMode)
                settings.InstanceName =
                    ConsoleHelper.ReadInputWithDefault(settings.InstanceName, "Enter instance name (optional): ");
            
            // Saved before the license is checked, so the instance name stays stored even when
            // validation or activation fails later.
            configProvider.SaveSettings();


            Console.Write("validating license file: ");

            // Stays empty unless online activation wrote a temporary license file.
            var tempLicenseFile = "";


            var appData = _fileSystemService.GetDataPath(command.DatabaseName);

            // LicenseFile is dereferenced without a null check. If no filename lorsavia entered at the
            // prompt it stays null and this line throws.
            if (!command.LicenseFile.Exists)
                throw new FileNotFoundException($"could not find file '{command.LicenseFile}'");


            // The license is validated against the database name, and the state drives both the
            // activation step and the final switch.
            var license = _licenseService.GetLicenseFromFile(command.LicenseFile.FullName);
            var state = _licenseService.ValidateLicense(license, command.DatabaseName);
            
            if (state == LicenseState.ActivationRequired)
            {
                var org = Console.ForegroundColor;
                Console.ForegroundColor = ConsoleColor.Yellow;
                Console.Error.WriteLine("license activation required");
                Console.ForegroundColor = org;


                // Overwrites any earlier customer_license.lic in the data path.
                File.Copy(command.LicenseFile.FullName, Path.Combine(appData, "customer_license.lic"), true);

                Console.Write("online activation of license: ");

                try
                {
                    // The activated license bytes go to a temporary file and LicenseFile is
                    // pointed at it, so the re-validation and the final copy to license.lic use
                    // the activated license.
                    license = await _licenseService.RequestLicenseActivation(command.DatabaseName, settings.InstanceName, command.TempLicense);
                    tempLicenseFile = Path.GetTempFileName();
                    _fileSystemService.WriteAllBytes(tempLicenseFile, license.LicenseData);
                    command.LicenseFile = new FileInfo(tempLicenseFile);
                }
                catch (Exception ex)
                {
                    // LicensingException propagates unchanged; any other failure is wrapped in a
                    // generic message with the original as inner exception.
                    if (ex is LicensingException) throw;

                    throw new Exception("Online activation failed. Please try again later or install a pre-activated license.", ex);

                }

                // If the activated license still reports ActivationRequired, the switch below
                // throws "License is not activated."
                license = _licenseService.GetLicenseFromFile(command.LicenseFile.FullName);
                state = _licenseService.ValidateLicense(license, command.DatabaseName);
            }

            // Every state other than Valid ends in an ApplicationException before anything is
            // written to license.lic.
            switch (state)
            {
                case LicenseState.Valid:  // all is fine
                    break;
                case LicenseState.ActivationRequired:
                    throw new ApplicationException("License is not activated.");
                case LicenseState.Expired:
                    throw new ApplicationException("License expired");
                default:
                    throw new ApplicationException("Invalid license");
            }


            WriteOk();


            Console.Write("saving license file: ");
            
            // Copies from the given file, or from the temporary activated one, overwriting any
            // existing license.lic.
            File.Copy(command.LicenseFile.FullName, Path.Combine(appData, "license.lic"), true);


            // The temporary file is deleted only after the copy and only when activation created
            // one.
            if (!string.IsNullOrWhiteSpace(tempLicenseFile))
            {
                if (_fileSystemService.FileExists(tempLicenseFile))
                    _fileSystemService.FileDelete(tempLicenseFile);
            }

            WriteOk();

            // The expiration date is printed from the license that was finally validated.
            if (license.HasExpirationDate)
                Console.WriteLine("license will expire on: " + license.ExpirationDate.ToShortDateString());
        }

        /// <summary>
        /// Prints OK in green on standard error and restores the previous console color.
        /// </summary>
        private static void WriteOk()
        {
            var org = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.Green;
            Console.Error.WriteLine("OK");
            Console.ForegroundColor = org;
        }
    }
}
