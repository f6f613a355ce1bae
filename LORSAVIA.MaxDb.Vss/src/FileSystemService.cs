/*
 * Wraps file and directory operations behind IFileSystemService. GetDataPath builds a per-database
 * folder under CommonApplicationData; on Windows it creates the folder with an access list giving
 * full control to administrators, LocalSystem and, when the name resolves, NETWORK SERVICE.
 * MoveFile moves a file and then removes the folders it leaves empty, and IsLocalPath checks
 * whether a path's drive is a network drive. The other members pass straight through to System.IO.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Collections.Generic;

namespace LORSAVIA.MaxDb.Vss
{
    public class FileSystemService : IFileSystemService
    {
        public FileSystemService() { }

        /// <summary>
        /// Each rule inherits to subfolders and files (ContainerInherit with ObjectInherit), so
        /// everything later created in the folder gets the same accounts.
        /// </summary>
        private DirectorySecurity CreateDirectorySecurity()
        {
            DirectorySecurity directorySecurity = new DirectorySecurity();
            FileSystemAccessRule builtinAdministrators =
                new FileSystemAccessRule(
                    new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null),
                    FileSystemRights.FullControl,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.None,
                    AccessControlType.Allow
                        );
            FileSystemAccessRule localSystemAccount =
                new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null),
                    FileSystemRights.FullControl,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.None,
                    AccessControlType.Allow
                        );
            try {
                FileSystemAccessRule networkServiceAccount =
                    new FileSystemAccessRule(
                        new NTAccount("NT AUTHORITY", "NETWORK SERVICE"),
                        FileSystemRights.FullControl,
                        InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                        PropagationFlags.None,
                        AccessControlType.Allow
                        );
                directorySecurity.AddAccessRule(networkServiceAccount);
            }
            catch (IdentityNotMappedException) {
                /* this may occur at Windows Small Business Server 2008 because NETWORK SERVICE gets mapped to MACHINENAME$;
                   just be ok with BuiltinAdministrators and LocalSystem */
            }
            directorySecurity.AddAccessRule(builtinAdministrators);
            directorySecurity.AddAccessRule(localSystemAccount);
            //Disable inheritance of access rules from the parent folder
            directorySecurity.SetAccessRuleProtection(isProtected: true, preserveInheritance: true);
            return directorySecurity;
        }
        /// <summary>
        /// Path is CommonApplicationData\Ellatec.MaxDbVSSWriter\Instance_&lt;databaseName&gt;. The
        /// restricted ACL is applied only when this call creates the folder. An existing folder
        /// keeps the permissions it already has.
        /// </summary>
        public string GetDataPath(string databaseName)
        {
            // For database MAXDB1 the path ends in Instance_MAXDB1, and a null name gives a folder
            // ending in Instance_.
            var dataPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                @"Ellatec.MaxDbVSSWriter\Instance_" + databaseName);
            if (!Directory.Exists(dataPath)) {
                if (OperatingSystem.IsWindows()) {
                    // FileSystemAclExtensions creates the folder with the access list applied at
                    // creation time, so it never exists with default permissions.
                    CreateDirectorySecurity().CreateDirectory(dataPath);
                }
                else {
                    // access rules are Windows security; elsewhere the folder keeps the file system's permissions
                    Directory.CreateDirectory(dataPath);
                }
            }
            return dataPath;
        }

        public bool FileExists(string filePath)
        {
            return File.Exists(filePath);
        }

        public void WriteAllBytes(string filePath, byte[] data)
        {
            File.WriteAllBytes(filePath, data);
        }

        public void FileDelete(string filePath)
        {
            File.Delete(filePath);
        }

        public X509Certificate ReadCertifcateFile(string filePath)
        {
            return X509Certificate.CreateFromCertFile(filePath);
        }

        public IEnumerable<string> GetFiles(string path, string pattern)
        {
            // A missing folder yields an empty array instead of DirectoryNotFoundException.
            return Directory.Exists(path) ? Directory.GetFiles(path, pattern) : new string[0];
        }

        public bool IsLocalPath(string path)
        {
            string rootedPath; //If path contains only filename Path.GetDirectoryName returns an empty string
            try {
                rootedPath = Path.GetDirectoryName(path);
            }
            catch (ArgumentException) {
                rootedPath = null;
            }
            // A bare file name gives an empty string, a root such as C:\ gives null, and a path
            // rejected with ArgumentException is mapped to null; all three count as local.
            if (string.IsNullOrEmpty(rootedPath)) {
                return true;
            }

            DirectoryInfo dir = new DirectoryInfo(rootedPath);
            // The path's root is matched case-insensitively against the drive names. A D:\ path is
            // non-local only when D: is a network drive, and a UNC root such as \\server\share
            // matches no drive, so FirstOrDefault returns false.
            return DriveInfo.GetDrives()
                .Where(drive => string.Compare(dir.Root.FullName, drive.Name, StringComparison.OrdinalIgnoreCase) == 0)
                .Select(drive => drive.DriveType != DriveType.Network)
                .FirstOrDefault();
        }

        public void MoveFile(string path, string newPath)
        {
            var directoryName = Path.GetDirectoryName(newPath);
            if (directoryName != null) {
                Directory.CreateDirectory(directoryName);
            }
            // File.Move throws IOException when newPath already exists; in that case the cleanup
            // below is skipped.
            File.Move(path, newPath);

            DeleteEmptyDirectoryTree(path);
        }

        private void DeleteEmptyDirectoryTree(string path)
        {
            FileInfo fileInfo = new FileInfo(path);

            var emptyDir = fileInfo.Directory;

            // The loop climbs from the old folder, deleting each empty one, and stops at the first
            // non-empty folder or at a root (Parent is null), so a drive root is never deleted.
            // For example, moving C:\a\b\f.txt out of a C:\a that holds nothing else deletes
            // C:\a\b and then C:\a.
            while ((emptyDir?.Parent != null) && !emptyDir.EnumerateFileSystemInfos().Any()) {
                //Directory is empty so delete it
                emptyDir.Delete();

                emptyDir = emptyDir.Parent;
            }
        }
    }
}
