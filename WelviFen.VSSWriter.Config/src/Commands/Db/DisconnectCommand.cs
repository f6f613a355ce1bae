/*
 * Database command for disconnecting the writer; -r skips every service and credential step.
 */
namespace LORSAVIA.MaxDb.Vss.Commands.Db
{
    using CommandLineParser.Arguments;

    internal class DisconnectCommand : DbCommand
    {
        [SwitchArgument('r', false, Description = "Run mode (no service operations")]
        public bool RunMode { get; set; }
    }
}
