using CommandLineParser.Arguments;

namespace Garrodex.MaxDb.Vss.Commands.Db
{
    class DisconnectCommand : DbCommand
    {
        /// <summary>
        /// Skips the stop and uninstall steps; the user is still removed.
        /// </summary>
        [SwitchArgument('r', "run", false, Description = "run mode, do not check service")]
        public bool RunMode { get; set; }
    }
}
