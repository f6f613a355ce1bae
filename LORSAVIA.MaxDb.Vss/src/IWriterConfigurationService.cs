namespace LORSAVIA.MaxDb.Vss
{
    using System.Collections.Generic;
    using System.Configuration;

    using LORSAVIA.Vss;

    /// <summary>
    /// Represents a service that reads MaxDB VSS Writer configuration.
    /// </summary>
    public interface IWriterConfigurationService
    {
        /// <summary>
        /// Gets .NET configuration.
        /// </summary>
        /// <returns>Configuration document.</returns>
        System.Configuration.Configuration GetConfiguration();

        /// <summary>
        /// Gets name of database this instance writer is backing up.
        /// </summary>
        string DatabaseName { get; }

        /// <summary>
        /// Gets credentials to be used by the writer.
        /// </summary>
        Credentials WriterCredentials { get; }

        /// <summary>
        /// Gets backup settings.
        /// </summary>
        IWriterSettings Settings { get; }

        /// <summary>
        /// Gets a list of database names with installed clients starting with "Backagent For SAP".
        /// </summary>
        IEnumerable<string> GetDatabaseInstallationsWithClients();
    }
}
