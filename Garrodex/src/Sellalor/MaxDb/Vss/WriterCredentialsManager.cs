/*
 * Manages the writer's stored credentials in a database's data directory. Saving loads the
 * certificate from service.crt there and passes it, with the user name and password, to
 * CredentialsSerializer. Removing deletes service.crt and secconfig.xml. IsKeyAvailable reports
 * whether service.crt exists and can be read.
 */
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Security;
using System;
using Common.Logging;

namespace Sellalor.MaxDb.Vss
{
    internal class WriterCredentialsManager : IWriterCredentialsManager
    {
        private readonly IFileSystemService _fileSystemService;
        private readonly ILog _log;

        public WriterCredentialsManager(ILogManager logManager, IFileSystemService fileSystemService)
        {
            _log = logManager.GetLogger(nameof(WriterCredentialsManager));
            _fileSystemService = fileSystemService;
        }

        public void SaveCredentials(string databaseName, string username, SecureString password)
        {
            string dataPath = _fileSystemService.GetDataPath(databaseName);

            var certFile = Path.Combine(dataPath, "service.crt");
            // The certificate must already be in the data directory; errors from loading it are
            // not caught here and reach the caller.
            var cert = new X509Certificate2(_fileSystemService.ReadCertifcateFile(certFile));

            var credentials = new Credentials
            {
                Username = username,
                Password = password
            };

            var serializer = new CredentialsSerializer(dataPath);
            serializer.Serialize(credentials, cert);
        }

        public void RemoveCredentials(string databaseName)
        {
            string dataPath = _fileSystemService.GetDataPath(databaseName);

            var certFile = Path.Combine(dataPath, "service.crt");
            // Each file is checked before it is deleted, so a missing file is skipped.
            if (_fileSystemService.FileExists(certFile))
            {
                _fileSystemService.FileDelete(certFile);
            }

            var credentialFile = Path.Combine(dataPath, "secconfig.xml");
            if (_fileSystemService.FileExists(credentialFile))
            {
                _fileSystemService.FileDelete(credentialFile);
            }
        }

        public bool IsKeyAvailable(string databaseName)
        {
            string dataPath = _fileSystemService.GetDataPath(databaseName);

            var certFile = Path.Combine(dataPath, "service.crt");
            if (!_fileSystemService.FileExists(certFile))
            {
                return false;
            }

            // A certificate that exists but cannot be read is logged and reported as unavailable
            // instead of throwing.
            try
            {
                _fileSystemService.ReadCertifcateFile(certFile);
                return true;
            }
            catch (Exception ex)
            {
                _log.Error(ex.Message, ex);
            }

            return false;
        }
    }
}
