/*
 * Database command whose -m argument names the data volume metadata file used for automatic
 * recovery.
 */
using CommandLineParser.Arguments;

namespace Sellalor.MaxDb.Vss.Commands.Db
{
    internal class TriggerRecoveryCommand : DbCommand
    {
        [ValueArgument(typeof(string), 'm', "metadata", Description = "data volume metadata")]
        public string DataVolumeMetadataPath { get; set; }
    }
}
