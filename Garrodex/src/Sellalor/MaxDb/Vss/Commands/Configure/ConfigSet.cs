/*
 * Named sets of predefined configuration values that can be chosen from the command line.
 */
namespace Sellalor.MaxDb.Vss.Commands.Configure
{
    public enum ConfigSet
    {
        Default,
        Veeam,
        AzureBackup
    }
}
