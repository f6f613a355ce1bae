/*
 * Declares the file-system operations that callers go through: byte and text reads and writes,
 * existence checks, listing by pattern, moving, deleting, sizing, directory creation, certificate
 * loading and finding the processes tied to a path.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;

namespace Garrodex.MaxDb.Vss
{
    public interface IFileSystemService
    {
        string GetDataPath(string databaseName);

        bool FileExists(string filePath);

        bool DirectoryExists(string path);

        byte[] ReadAllBytes(string filePath);

        void WriteAllBytes(string filePath, byte[] data);

        string ReadText(string filePath);
        
        void WriteText(string filePath, string data);

        void FileDelete(string filePath);

        X509Certificate ReadCertifcateFile(string filePath);

        IEnumerable<string> GetFiles(string path, string pattern);
        
        bool IsLocalPath(string path);

        void MoveFile(string path, string newPath);

        /// <summary>
        /// The size comes back as a double in the chosen unit, so fractional sizes are kept.
        /// </summary>
        double GetFileSize(string filePath, FileSizeType fileSizeType = FileSizeType.MB);

        void EnsureDirectoryExists(string path);

        /// <summary>
        /// filesToKeep sets how many files matching the pattern remain.
        /// </summary>
        void DeleteOldestFiles(string path, string pattern, int filesToKeep);

        IEnumerable<Process> WhoIsLockingFile(string path);
    }
}
