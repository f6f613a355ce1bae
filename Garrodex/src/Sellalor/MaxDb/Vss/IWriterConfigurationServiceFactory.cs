/*
 * Returns the writer configuration service for a database; the callers treat null as no
 * configuration.
 */
namespace Sellalor.MaxDb.Vss
{
    internal interface IWriterConfigurationServiceFactory
    {
        IWriterConfigurationService GetConfigurationService(string databaseName);
    }
}
