/*
 * Resolves a database's configuration service; callers treat null as a missing configuration.
 */
namespace LORSAVIA.MaxDb.Vss
{
    using Configuration;

    interface IWriterConfigurationServiceFactory
    {
        IWriterConfigurationService GetConfigurationService(string databaseName);
    }
}
