/*
 * Validates a license file for a database and copies it into that database's data path only when
 * it is valid. Each step prints a label on standard output and a green OK on standard error. Every
 * state other than Valid ends in an exception, which Main reports as a failed command.
 */
using System;
using System.IO;

namespace LORSAVIA.MaxDb.Vss.Commands.Licensing
{
    internal class InstallLicenseCommandHandler : ConsoleCommandHandler<InstallLicenseCommand>
    {
        private readonly ILicenseService _licenseService;
        private readonly IFileSystemService _fileSystemService;

        public InstallLicenseCommandHandler(ILicenseService licenseService, IFileSystemService fileSystemService)
        {
            _licenseService = licenseService;
            _fileSystemService = fileSystemService;
        }

        public override void Handle(InstallLicenseCommand command)
        {
            Console.Write(@"validating license file: ");
            // A null or missing path throws here, before the license service reads anything.
            if (!File.Exists(command.LicenseFile))
            {
                throw new FileNotFoundException($"could not find file '{command.LicenseFile}'");
            }
            var license = _licenseService.GetLicenseFromFile(command.LicenseFile);
            var licenseState = _licenseService.ValidateLicense(license, command.DatabaseName);

            switch (licenseState)
            {
                // This branch always throws, and the exception message carries the instance key to
                // use when requesting an activated license.
                case LicenseState.ActivationRequired:
                    var warningColor = Console.ForegroundColor;
                    Console.ForegroundColor = ConsoleColor.Yellow;
                    Console.Error.WriteLine(@"activation required");
                    Console.ForegroundColor = warningColor;

                    Console.Write(@"online activation of license: ");
                    var instanceKey = _licenseService.GetInstanceKey(command.DatabaseName);
                    throw new ApplicationException(
                        $"online activation failed. Please request an activated license with following instance key:\n{instanceKey}");
                case LicenseState.Expired:
                    throw new ApplicationException(@"License expired");
                case LicenseState.Valid:
                    break;
                // Any state other than the three named ones is treated as an invalid license.
                default:
                    throw new ApplicationException(@"Invalid license");
            }
            WriteOk();

            Console.Write(@"saving license file: ");

            var dataPath = _fileSystemService.GetDataPath(command.DatabaseName);
            // The copy is always named license.lic and overwrites any existing one, so installing
            // again replaces the previous license.
            File.Copy(command.LicenseFile, Path.Combine(dataPath, "license.lic"), true);
            WriteOk();
        }
        /// <summary>
        /// Restores the previous foreground color after writing, so later output keeps its color.
        /// </summary>
        private static void WriteOk()
        {
            var okColor = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.Green;
            Console.Error.WriteLine(@"OK");
            Console.ForegroundColor = okColor;
        }
    }
}
