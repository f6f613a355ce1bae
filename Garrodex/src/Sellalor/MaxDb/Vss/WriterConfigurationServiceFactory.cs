/*
 * Builds a new WriterConfigurationService on every call, with the file system service resolved
 * from the container, so configuration and settings are read again each time.
 */
using SimpleInjector;

namespace Sellalor.MaxDb.Vss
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
            var fileSystemService = _container.GetInstance<IFileSystemService>();
            return new WriterConfigurationService(fileSystemService, databaseName);
        }
    }
}
