/// <summary>
/// Component bound to ServerSettings, holding the two dependencies passed in.
/// </summary>
internal sealed class HostConfigurationTask : ComponentBase<ServerSettings>
{
    private readonly IWatchdogConfigurator _dbm;
    private readonly IKeyValueWriter _messageTransport;

    public HostConfigurationTask(IWatchdogConfigurator dbm, IKeyValueWriter messageTransport)
    {
        _dbm = dbm;
        _messageTransport = messageTransport;
    }
}
