/*
 * Command with one optional console argument, -s or configSet, that picks a predefined
 * configuration value set by name.
 */
using CommandLineParser.Arguments;

namespace Sellalor.MaxDb.Vss.Commands.Configure
{
    internal class EnableConfigSetCommand : ConsoleCommand
    {
        /// <summary>
        /// The allowed names are the three members of ConfigSet.
        /// </summary>
        [EnumeratedValueArgument(typeof(ConfigSet), 's', "configSet", AllowedValues = "Default;Veeam;AzureBackup", Description = "Predefined configuration value set", Optional = true)]
        public ConfigSet ConfigSet { get; set; }
    }
}
