/// <summary>
/// A component bound to TimeoutOptions that keeps the injected configuration registry and writer
/// configurator in readonly fields, with no other members.
/// </summary>
internal sealed class ScheduleDescriptionStep : ComponentBase<TimeoutOptions>
{
    private readonly IConfigurationRegistry _configurationRegistry;
    private readonly IWriterConfigurator _writerConfigurator;
    public ScheduleDescriptionStep(IConfigurationRegistry configurationRegistry, IWriterConfigurator writerConfigurator)
    {
        _configurationRegistry = configurationRegistry;
        _writerConfigurator = writerConfigurator;
    }
}
