namespace LORSAVIA.MaxDb.Vss
{
    /// <summary>
    /// Provides method to work with MaxDB licenses.
    /// </summary>
    public interface ILicenseService
    {
        /// <summary>
        /// Gets instance key for the specified database.
        /// </summary>
        /// <param name="databaseName">Database name.</param>
        /// <returns>Database instance key.</returns>
        string GetInstanceKey(string databaseName);

        /// <summary>
        /// Gets a license for the specified database instance.
        /// </summary>
        /// <param name="databaseName">Database name.</param>
        /// <returns>License instance.</returns>
        License GetLicense(string databaseName);

        /// <summary>
        /// Gets a license from the file.
        /// </summary>
        /// <param name="fileName">Path to license file.</param>
        /// <returns>License instance.</returns>
        License GetLicenseFromFile(string fileName);

        /// <summary>
        /// Validates the license.
        /// </summary>
        /// <param name="license">License instance.</param>
        /// <param name="databaseName">Database name.</param>
        /// <returns>License state.</returns>
        LicenseState ValidateLicense(License license, string databaseName);
    }
}
