/*
 * Database command that starts autorecovery; -m names the metadata file or a directory holding it.
 */
namespace LORSAVIA.MaxDb.Vss.Commands.Db
{
    using CommandLineParser.Arguments;

    internal class TriggerRecoveryCommand : DbCommand
    {
        [ValueArgument(typeof(string), 'm', "metadata", Description = "data volume metadata")]
        public string DataVolumeMetadataPath { get; set; }
    }
}
