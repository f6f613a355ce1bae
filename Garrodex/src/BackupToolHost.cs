/// <summary>
/// Adds no behavior of its own; everything comes from the base host.
/// </summary>
internal sealed class BackupToolHost : HostBase<ToolCommand>
{
    public BackupToolHost(IConfigurationRegistry registry) : base(registry)
    {
    }
}
