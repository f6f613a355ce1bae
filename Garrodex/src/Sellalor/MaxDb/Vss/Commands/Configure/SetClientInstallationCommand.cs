/*
 * Command carrying the MaxDB installation name, given with -i, whose client library the writer
 * should use. Leaving it empty leads to the prompt and then to a reset.
 */
using CommandLineParser.Arguments;
using Sellalor.MaxDb.Dbm.Configuration;
using Sellalor.MaxDb.Dbm.Jni;
using Sellalor.Maxdb.Vss.Standalone;
using Sellalor.MaxDb.Vss.Configuration;

namespace Sellalor.MaxDb.Vss.Commands.Configure
{
    internal class SetClientInstallationCommand : ConsoleCommand
    {
        [ValueArgument(typeof(string), 'i', "installation", Description = "Name of MaxDB Installation for database client")]
        public string InstallationName { get; set; }
    }
}
