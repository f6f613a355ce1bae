/*
 * Declares a factory that returns an IWriterConfigurationService for a given database name.
 */
namespace Garrodex.MaxDb.Vss
{
    interface IWriterConfigurationServiceFactory
    {
        IWriterConfigurationService GetConfigurationService(string databaseName);
    }
}
