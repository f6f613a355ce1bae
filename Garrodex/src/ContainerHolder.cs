/*
 * Partial class implementing IConfigurationRegistry around a SimpleInjector Container passed to
 * its constructor.
 */
using SimpleInjector;

internal sealed partial class ContainerHolder : IConfigurationRegistry
{
    private readonly Container _container;

    public ContainerHolder(Container container)
    {
        _container = container;
    }
}
