/*
 * Starts autorecovery for a database by writing restore.config into the database data path and
 * then sending the service command 0x80; the config holds only the metadata file path. The
 * metadata file is first parsed as RestoreConfigurationData JSON only to check it, and the parsed
 * result is discarded.
 */
namespace LORSAVIA.MaxDb.Vss.Commands.Db
{
    using System;
    using System.IO;
    using System.Text;

    internal class TriggerRecoveryCommandHandler : ConsoleCommandHandler<TriggerRecoveryCommand>
    {
        private readonly IFileSystemService _fileSystemService;
        private readonly IWriterServiceManager _serviceManager;

        public TriggerRecoveryCommandHandler(IWriterServiceManager serviceManager, IFileSystemService fileSystemService)
        {
            _serviceManager = serviceManager;
            _fileSystemService = fileSystemService;
        }

        public override void Handle(TriggerRecoveryCommand command)
        {
            Console.Write("validating autorecovery metadata ");
            // The file is read through File directly, not IFileSystemService; a read failure
            // throws before restore.config is touched.
            RestoreConfigurationData.FromJson(File.ReadAllText(command.DataVolumeMetadataPath));
            WriteOk();

            Console.Write("starting autorecovery ");
            var configurationData = new RestoreConfigurationData
            {
                DataVolumeMetadataPath = command.DataVolumeMetadataPath
            };
            var configPath = Path.Combine(_fileSystemService.GetDataPath(command.DatabaseName), "restore.config");
            if (_fileSystemService.FileExists(configPath))
            {
                _fileSystemService.FileDelete(configPath);
            }
            try
            {
                _fileSystemService.WriteAllBytes(configPath, Encoding.UTF8.GetBytes(configurationData.ToJson()));
                _serviceManager.SendCommand(command.DatabaseName, 0x80);
                WriteOk();
            }
            catch
            {
                // If writing the file or sending the command fails, the file is removed again and
                // the error is rethrown.
                if (_fileSystemService.FileExists(configPath))
                {
                    _fileSystemService.FileDelete(configPath);
                }
                throw;
            }
        }

        static void WriteOk()
        {
            var color = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.Green;
            Console.Error.WriteLine("OK");
            Console.ForegroundColor = color;
        }
    }
}
