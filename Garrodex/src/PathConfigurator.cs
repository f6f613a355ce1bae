/// <summary>
/// Component over SettingsBase. It holds a static array of three lookup-string keys, plus the
/// IConfigurationRegistry and IWriterConfigurator passed to its constructor.
/// </summary>
internal sealed class PathConfigurator : ComponentBase<SettingsBase>
{
    /// <summary>
    /// The array is filled once when the type is initialized, so LookupStrings.Get runs then and
    /// not for each instance.
    /// </summary>
    private static readonly string[] PathKeys =
    {
        LookupStrings.Get(-574875434),
        LookupStrings.Get(-574875428),
        LookupStrings.Get(-574875445)
    };

    private readonly IConfigurationRegistry _configurationRegistry;
    private readonly IWriterConfigurator _writerConfigurator;

    public PathConfigurator(IConfigurationRegistry configurationRegistry, IWriterConfigurator writerConfigurator)
    {
        _configurationRegistry = configurationRegistry;
        _writerConfigurator = writerConfigurator;
    }
}
