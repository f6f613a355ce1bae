/// <summary>
/// Component over ChannelSettingsModel whose only field is an IWatchdogConfigurator supplied by its
/// constructor.
/// </summary>
internal sealed class ChannelSelectionPrompt : ComponentBase<ChannelSettingsModel>
{
    private readonly IWatchdogConfigurator _watchdogConfigurator;

    public ChannelSelectionPrompt(IWatchdogConfigurator watchdogConfigurator)
    {
        _watchdogConfigurator = watchdogConfigurator;
    }
}
