namespace LORSAVIA.MaxDb.Vss
{
    using System.Collections.Generic;
    using System.Security.Cryptography.X509Certificates;

    /// <summary>
    /// Represents a service operating the file system.
    /// </summary>
    public interface IFileSystemService
    {
        /// <summary>
        /// Gets the root data path for the specified database.
        /// </summary>
        /// <param name="databaseName">Database name to find data path.</param>
        /// <returns>The root data path.</returns>
        string GetDataPath(string databaseName);

        /// <summary>
        /// Determines whether the specified file exists.
        /// </summary>
        /// <param name="filePath">Path to file.</param>
        /// <returns>True if the caller has the required permissions and path contains the name of an existing file; otherwise, false.</returns>
        bool FileExists(string filePath);

        /// <summary>
        /// Creates new file and writes data into it.
        /// </summary>
        /// <param name="filePath">File path.</param>
        /// <param name="data">Data for writing.</param>
        void WriteAllBytes(string filePath, byte[] data);

        /// <summary>
        /// Deletes a file.
        /// </summary>
        /// <param name="filePath">Path to file to delete.</param>
        void FileDelete(string filePath);

        /// <summary>
        /// Reads a certificate from the file.
        /// </summary>
        /// <param name="filePath">File path.</param>
        /// <returns>Certificate</returns>
        X509Certificate ReadCertifcateFile(string filePath);

        /// <summary>
        /// Gets a list of files that match the specified pattern.
        /// </summary>
        /// <param name="path">Path to get files from.</param>
        /// <param name="pattern">Pattern to match against file names.</param>
        /// <returns>A list of files.</returns>
        IEnumerable<string> GetFiles(string path, string pattern);

        /// <summary>
        /// Checks whether the specified path is local.
        /// </summary>
        /// <param name="path">Path to check.</param>
        /// <returns>True if path is local; otherwise, false.</returns>
        bool IsLocalPath(string path);

        /// <summary>
        /// Moves a file.
        /// </summary>
        /// <param name="path">Target file path.</param>
        /// <param name="newPath">New path for target file.</param>
        void MoveFile(string path, string newPath);
    }
}
