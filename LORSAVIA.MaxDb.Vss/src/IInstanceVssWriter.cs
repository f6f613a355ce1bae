namespace LORSAVIA.MaxDb.Vss
{
    using LORSAVIA.Vss;

    /// <summary>
    /// Represents the MaxDB VSS Instance Writer.
    /// </summary>
    public interface IInstanceVssWriter : IVssWriter
    {
        /// <summary>
        /// Initializes writer for using with specified database instance.
        /// </summary>
        /// <param name="instanceName">Name of the database instance.</param>
        void Initialize(string instanceName);

        /// <summary>
        /// Deletes externally created metadata and resets variables used for managed restore.
        /// </summary>
        /// <param name="metadataPath">Path to metadata directory to delete.</param>
        void OnUnmanagedRestore(string metadataPath = null);
    }
}
