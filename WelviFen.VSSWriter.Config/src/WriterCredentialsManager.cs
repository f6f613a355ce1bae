/*
 * Stores, removes and checks the writer's credentials in a database's data path, where a
 * service.crt certificate sits beside the LiveViewSettings.Sec.xml file that the serializer uses.
 */
using System;
using System.IO;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using Common.Logging;

namespace LORSAVIA.MaxDb.Vss
{
    internal class WriterCredentialsManager : IWriterCredentialsManager
    {
        private readonly IFileSystemService _fileSystemService;
        private readonly ILog _log;

        public WriterCredentialsManager(ILogManager logManager, IFileSystemService fileSystemService)
        {
            _log = logManager.GetLogger("WriterCredentialsManager");
            _fileSystemService = fileSystemService;
        }

        public void SaveCredentials(string databaseName, string username, SecureString password)
        {
            var dataPath = _fileSystemService.GetDataPath(databaseName);
            var certificate = _fileSystemService.ReadCertifcateFile(Path.Combine(dataPath, "service.crt"));

            var credentials = new Credentials {Username = username, Password = password};

            var credentialsSerializer = new CredentialsSerializer(dataPath);
            // The certificate read from service.crt is handed to the serializer together with the
            // credentials, and the serializer works in the data path.
            credentialsSerializer.Serialize(credentials, new X509Certificate2(certificate));
        }

        public void RemoveCredentials(string databaseName)
        {
            // Each file is deleted only when present, so removing twice, or with nothing saved,
            // does not fail on missing files.
            var dataPath = _fileSystemService.GetDataPath(databaseName);

            var file = Path.Combine(dataPath, "service.crt");
            if (_fileSystemService.FileExists(file))
            {
                _fileSystemService.FileDelete(file);
            }

            file = Path.Combine(dataPath, "LiveViewSettings.Sec.xml");
            if (_fileSystemService.FileExists(file))
            {
                _fileSystemService.FileDelete(file);
            }
        }

        /// <summary>
        /// True only when service.crt exists and reads without an exception; a read error is logged
        /// and gives false.
        /// </summary>
        public bool IsKeyAvailable(string databaseName)
        {
            var dataPath = _fileSystemService.GetDataPath(databaseName);
            var file = Path.Combine(dataPath, "service.crt");

            if (!_fileSystemService.FileExists(file)) return false;

            try
            {
                _fileSystemService.ReadCertifcateFile(file);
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
