/*
 * Returns a System.Configuration Configuration and exposes the database name, writer credentials,
 * IWriterSettings and a list of installation names.
 */
using System.Collections.Generic;
using System.Configuration;

namespace Garrodex.MaxDb.Vss
{
    public interface IWriterConfigurationService
    {
        Configuration GetConfiguration();

        string DatabaseName { get; }

        Credentials WriterCredentials { get; }

        IWriterSettings Settings { get; }

        IEnumerable<string> GetDatabaseInstallationsWithClients();
    }
}
