/*
 * Command that picks one of the two predefined writer setting sets allowed for -s;
 * EnableConfigSetCommandHandler applies the chosen set.
 */
namespace LORSAVIA.MaxDb.Vss.Commands.Configure
{
    using CommandLineParser.Arguments;

    internal class EnableConfigSetCommand : ConsoleCommand
    {
        [EnumeratedValueArgument(typeof(ConfigSet), 's', "configSet", AllowedValues = "Default;Veeam", Description = "Predefined configuration value set", Optional = true)]
        public ConfigSet ConfigSet { get; set; }
    }
}
