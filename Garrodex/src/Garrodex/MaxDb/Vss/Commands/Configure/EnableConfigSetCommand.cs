/*
 * Defines the command that takes an optional -s/--configSet value, parsed into one of the three
 * ConfigSet members: Default, Veeam or AzureBackup.
 */
using CommandLineParser.Arguments;

namespace Garrodex.MaxDb.Vss.Commands.Configure
{
    public enum ConfigSet
    {
        Default,
        Veeam,
        AzureBackup
    }

    class EnableConfigSetCommand : ConsoleCommand
    {
        [EnumeratedValueArgument(typeof(ConfigSet), 's', "configSet", 
            AllowedValues = "Default;Veeam;AzureBackup", 
            Description = "Predefined configuration value set", 
            Optional = true)]
        public ConfigSet ConfigSet { get; set; }
    }
}
