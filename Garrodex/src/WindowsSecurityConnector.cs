/*
 * Windows-only key-value writer that keeps the watchdog configurator and security service given to
 * its constructor. The platform attribute lets analyzers flag calls from other operating systems.
 */
using System.Runtime.Versioning;
using Garrodex.MaxDb.Vss.Security;

[SupportedOSPlatform("windows")]
internal sealed class WindowsSecurityConnector : IKeyValueWriter
{
    private IWatchdogConfigurator _configurator;
    private ISecurityService _securityService;

    public WindowsSecurityConnector(IWatchdogConfigurator configurator, ISecurityService securityService)
    {
        _configurator = configurator;
        _securityService = securityService;
    }
}
