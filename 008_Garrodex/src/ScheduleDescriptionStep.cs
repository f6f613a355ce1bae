/// <summary>
/// Component bound to TimeoutOptions. It keeps the two dependencies handed to its constructor.
/// </summary>
internal sealed class ScheduleDescriptionStep : ComponentBase<TimeoutOptions>
{
    private readonly IConfigurationRegistry _tracingSettings;
    private readonly IWriterConfigurator _serviceInstaller;
    public ScheduleDescriptionStep(IConfigurationRegistry tracingSettings, IWriterConfigurator serviceInstaller)
    {
        _tracingSettings = tracingSettings;
        _serviceInstaller = serviceInstaller;
    }
}
