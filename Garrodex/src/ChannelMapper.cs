/// <summary>
/// ComponentBase over ChannelItem that keeps the watchdog configurator passed to its constructor.
/// </summary>
internal sealed class ChannelMapper : ComponentBase<ChannelItem>
{
    private IWatchdogConfigurator _configurator;

    public ChannelMapper(IWatchdogConfigurator configurator)
    {
        _configurator = configurator;
    }
}
