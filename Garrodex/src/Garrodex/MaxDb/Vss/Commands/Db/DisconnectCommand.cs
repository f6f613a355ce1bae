/*
 * Options for the disconnect command: DbCommand's login data plus a run mode switch.
 */
using CommandLineParser.Arguments;

namespace Garrodex.MaxDb.Vss.Commands.Db

{
    class DisconnectCommand : DbCommand
    {
        [SwitchArgument('r', "run", false, Description = "run mode, do not check service")]
        public bool RunMode { get; set; }
    }
}
