/*
 * Options for installing a license: a license file that may be left out and need not exist at
 * parse time, a temp switch passed on to online activation, and a batch switch that skips the
 * instance name prompt.
 */
using System.IO;
using CommandLineParser.Arguments;

namespace Garrodex.MaxDb.Vss.Commands.Licensing
{
    class InstallLicenseCommand : ConsoleCommand
    {
        [FileArgument('f', "file",
            Description = "License file", FileMustExist = false, Optional = true)]
        public FileInfo LicenseFile { get; set; }

        [SwitchArgument('t', "temp", false)]
        public bool TempLicense { get; set; }

        [SwitchArgument('b', "batch", false, Description = "batch mode, no user input requested")]
        public bool BatchMode { get; set; }
    }
}
