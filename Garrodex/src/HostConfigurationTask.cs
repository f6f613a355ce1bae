/// <summary>
/// A component bound to ServerSettings whose only members are its constructor and readonly fields
/// holding the injected watchdog configurator and key-value writer.
/// </summary>
internal sealed class HostConfigurationTask : ComponentBase<ServerSettings>
{
    private readonly IWatchdogConfigurator _watchdogConfigurator;
    private readonly IKeyValueWriter _keyValueWriter;

    public HostConfigurationTask(IWatchdogConfigurator watchdogConfigurator, IKeyValueWriter keyValueWriter)
    {
        _watchdogConfigurator = watchdogConfigurator;
        _keyValueWriter = keyValueWriter;
    }
}
