/*
 * Command that adds a license file path, given with -f or --file, to the shared options.
 */
using CommandLineParser.Arguments;

namespace LORSAVIA.MaxDb.Vss.Commands.Licensing
{
    internal class InstallLicenseCommand : ConsoleCommand
    {
        [ValueArgument(typeof (string), 'f', "file", Description = "License file")]
        public string LicenseFile { get; set; }
    }
}
