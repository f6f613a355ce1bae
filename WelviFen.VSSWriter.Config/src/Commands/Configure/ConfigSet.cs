/*
 * Names two configuration sets, Default and Veeam, pinned to values 0 and 1.
 */
namespace LORSAVIA.MaxDb.Vss.Commands.Configure
{
    public enum ConfigSet
    {
        Default = 0,
        Veeam = 1
    }
}
