/// <summary>
/// Looks up an IConfigurationFactory by name; ContainerHolder is one implementation.
/// </summary>
internal interface IConfigurationRegistry
{
    IConfigurationFactory GetConfiguration(string name);
}
