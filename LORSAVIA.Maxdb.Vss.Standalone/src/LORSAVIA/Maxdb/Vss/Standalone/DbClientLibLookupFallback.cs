/*
 * Selects whether lookup retries across all installations after a named miss.
 */
namespace LORSAVIA.Maxdb.Vss.Standalone
{
    public enum DbClientLibLookupFallback
    {
        Disabled = 0,
        AllInstallations = 1,
    }
}
