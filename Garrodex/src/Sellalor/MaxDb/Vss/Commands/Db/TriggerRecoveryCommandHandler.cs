/*
 * Starts an automatic recovery of a database from a data volume metadata file. The file is first
 * parsed as restore configuration JSON, so invalid content fails the command before anything is
 * written. A new restore.config holding only the metadata path then replaces any old one in the
 * database's data path, and the writer service is sent its recovery command. If writing or sending
 * fails, restore.config is deleted and the error rethrown, so no partial request is left behind.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Sellalor.Maxdb.Vss.Standalone;
using Welvifen.VssClient;

namespace Sellalor.MaxDb.Vss.Commands.Db
{
    internal class TriggerRecoveryCommandHandler : ConsoleCommandHandler<TriggerRecoveryCommand>
    {
        private readonly IFileSystemService _fileSystemService;
        private readonly IWriterServiceManager _serviceManager;

        public TriggerRecoveryCommandHandler(
            IWriterServiceManager serviceManager,
            IFileSystemService fileSystemService)
        {
            _serviceManager = serviceManager;
            _fileSystemService = fileSystemService;
        }

        public override Task HandleAsync(TriggerRecoveryCommand command)
        {
            Console.Write("validating autorecovery metadata ");

            // valid?
            RestoreConfigurationData.FromJson(File.ReadAllText(command.DataVolumeMetadataPath));

            WriteOk();

            Console.Write("starting autorecovery ");

            // Only the path goes into the new restore configuration, not the parsed content.
            var data = new RestoreConfigurationData
                           {
                               DataVolumeMetadataPath = command.DataVolumeMetadataPath
                           };

            var restoreConfigPath = Path.Combine(_fileSystemService.GetDataPath(command.DatabaseName), "restore.config");

            // Any earlier restore.config is removed before the new one is written.
            if (_fileSystemService.FileExists(restoreConfigPath))
            {
                _fileSystemService.FileDelete(restoreConfigPath);
            }

            try
            {
                _fileSystemService.WriteAllBytes(restoreConfigPath, Encoding.UTF8.GetBytes(data.ToJson()));

                // command 128 is triggering an auto recovery based on "restore.config" file
                _serviceManager.SendCommand(
                    command.DatabaseName,
                    128);
                WriteOk();
            }
            catch
            {
                if (_fileSystemService.FileExists(restoreConfigPath))
                {
                    _fileSystemService.FileDelete(restoreConfigPath);
                }

                throw;
            }

            return Task.CompletedTask;
        }

        private static void WriteOk()
        {
            var savedColor = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.Green;
            Console.Error.WriteLine("OK");
            Console.ForegroundColor = savedColor;
        }
    }
}
