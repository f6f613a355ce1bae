/// <summary>
/// Component over ValidationModel that keeps an IConfigurationRegistry and an IWriterConfigurator
/// from its constructor, the same two dependencies PathConfigurator takes.
/// </summary>
internal sealed class SetupCoordinator : ComponentBase<ValidationModel>
{
    private readonly IConfigurationRegistry _configurationRegistry;
    private readonly IWriterConfigurator _writerConfigurator;

    public SetupCoordinator(IConfigurationRegistry configurationRegistry, IWriterConfigurator writerConfigurator)
    {
        _configurationRegistry = configurationRegistry;
        _writerConfigurator = writerConfigurator;
    }
}
