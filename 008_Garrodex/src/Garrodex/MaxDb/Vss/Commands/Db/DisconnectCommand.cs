using CommandLineParser.Arguments;

namespace Garrodex.MaxDb.Vss.Commands.Db

{
    /// <summary>
    /// Options for disconnecting a database. Run mode skips service operations.
    /// </summary>
    class DisconnectCommand : DbCommand
    {
        [SwitchArgument('r', false, Description = "Run mode (no service operations)")]
        public bool RunMode { get; set; }
    }
}
