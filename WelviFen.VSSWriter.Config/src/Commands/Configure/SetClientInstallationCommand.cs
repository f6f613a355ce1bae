/*
 * Command naming the MaxDB installation for the database client lookup with -i; it may be left
 * empty.
 */
using CommandLineParser.Arguments;

namespace LORSAVIA.MaxDb.Vss.Commands.Configure
{
    internal class SetClientInstallationCommand : ConsoleCommand
    {
        [ValueArgument(typeof(string), 'i', "installation", Description = "Name of MaxDB Installation for database client")]
        public string InstallationName { get; set; }
    }
}
