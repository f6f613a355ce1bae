/// <summary>
/// Component over NotificationPromptModel whose only field is an IWatchdogConfigurator supplied by
/// its constructor.
/// </summary>
internal sealed class WatchdogSetup : ComponentBase<NotificationPromptModel>
{
    private readonly IWatchdogConfigurator _watchdogConfigurator;

    public WatchdogSetup(IWatchdogConfigurator watchdogConfigurator)
    {
        _watchdogConfigurator = watchdogConfigurator;
    }
}
