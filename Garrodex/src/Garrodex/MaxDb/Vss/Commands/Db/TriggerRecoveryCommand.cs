/*
 * Defines the recovery command's extra options: -m for the data volume metadata path and -b for
 * batch mode, which skips the log viewer.
 */
using CommandLineParser.Arguments;

namespace Garrodex.MaxDb.Vss.Commands.Db
{
    class TriggerRecoveryCommand : DbCommand
    {
        [ValueArgument(typeof(string), 'm', "metadata", Description = "data volume metadata")]
        public string DataVolumeMetadataPath { get; set; }

        [SwitchArgument('b', "batch", false, Description = "batch mode, do not open log viewer")]
        public bool BatchMode { get; set; }
    }
}
