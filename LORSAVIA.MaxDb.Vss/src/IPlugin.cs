namespace LORSAVIA.MaxDb.Vss
{
    using SimpleInjector;

    /// <summary>
    /// Represents a plugin registrator.
    /// </summary>
    public interface IPlugin
    {
        /// <summary>
        /// Registers services to be used by the plugin.
        /// </summary>
        /// <param name="container">Dependency injection container.</param>
        void Bootstrap(Container container);
    }
}
