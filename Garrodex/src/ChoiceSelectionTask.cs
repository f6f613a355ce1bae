/// <summary>
/// A component bound to AuthenticationInfo that holds an injected watchdog configurator and ey
/// converter, plus a static array of four choices, each read through LookupStrings.jl.
/// </summary>
internal sealed class ChoiceSelectionTask : ComponentBase<AuthenticationInfo>
{
    private readonly IWatchdogConfigurator _watchdogConfigurator;
    private readonly ey _dataTypeConverter;

    public ChoiceSelectionTask(IWatchdogConfigurator watchdogConfigurator, ey dataTypeConverter)
    {
        _watchdogConfigurator = watchdogConfigurator;
        _dataTypeConverter = dataTypeConverter;
    }

    private static readonly string[] Choices =
    [
        LookupStrings.jl(-574871305),
        LookupStrings.jl(-574871406),
        LookupStrings.jl(-574871416),
        LookupStrings.jl(-574871391)
    ];
}
