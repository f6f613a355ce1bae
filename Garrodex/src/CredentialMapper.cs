/// <summary>
/// ComponentBase over CredentialItem that keeps the watchdog configurator passed to its
/// constructor.
/// </summary>
internal sealed class CredentialMapper : ComponentBase<CredentialItem>
{
    private IWatchdogConfigurator _configurator;

    public CredentialMapper(IWatchdogConfigurator configurator)
    {
        _configurator = configurator;
    }
}
