/*
 * Builds a new configuration service on every call, so each call rereads that database's
 * configuration; the result is never null.
 */
using SimpleInjector;

namespace LORSAVIA.MaxDb.Vss
{
    internal class WriterConfigurationServiceFactory : IWriterConfigurationServiceFactory
    {
        private readonly Container _container;

        public WriterConfigurationServiceFactory(Container container)
        {
            _container = container;
        }
        
        public IWriterConfigurationService GetConfigurationService(string databaseName)
        {
            return new WriterConfigurationService(_container.GetInstance<IFileSystemService>(), databaseName);
        }
    }
}
