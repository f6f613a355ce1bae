/*
 * Triggers autorecovery for a database through its writer service. It checks that the metadata
 * file exists, is under the size limit and parses as RestoreConfigurationData. It makes sure the
 * service is started and then writes restore.config, holding a new session id and the metadata
 * path, into the database's data path. Next it sends control code 128 to the service. Outside
 * batch mode, it polls for the session file for up to 30 seconds and then opens LogViewer.exe for
 * that session.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Text;
using System.Threading.Tasks;
using Garrodex.MaxDb.Vss.Writers;


namespace Garrodex.MaxDb.Vss.Commands.Db
{
    class TriggerRecoveryCommandHandler : ConsoleCommandHandler<TriggerRecoveryCommand>
    {
        private readonly IFileSystemService _fileSystemService;
        private readonly IWriterServiceManager _serviceManager;

        public TriggerRecoveryCommandHandler(IWriterServiceManager serviceManager, IFileSystemService fileSystemService)
        {
            _serviceManager = serviceManager;
            _fileSystemService = fileSystemService;
        }


        public override async Task HandleAsync(TriggerRecoveryCommand command)
        {
            Console.Write("validating autorecovery metadata ");
            // All three checks (exists, size, parse) run before the service is touched, so a bad
            // file changes nothing.
            if (!_fileSystemService.FileExists(command.DataVolumeMetadataPath))
            {
                throw new FileNotFoundException($"could not find file '{command.DataVolumeMetadataPath}'");
            }

            // The size is in megabytes (GetFileSize's default unit), so files of 1 MB or more are
            // rejected.
            if (_fileSystemService.GetFileSize(command.DataVolumeMetadataPath) >= 1)
            {
                throw new InvalidOperationException($"could not load large file '{command.DataVolumeMetadataPath}'");
            }

            RestoreConfigurationData.FromJson(File.ReadAllText(command.DataVolumeMetadataPath)); // checks the validity of the file
            WriteOk();

            // EnsureServiceStarted runs inside the service manager's Synchronize for this database
            // name; it starts the service only if it is not running.
            _serviceManager.Synchronize(command.DatabaseName, () => { EnsureServiceStarted(command.DatabaseName); });

            Console.Write("starting autorecovery ");

            // The new Guid links restore.config to the session file that is awaited below and to
            // the log viewer arguments.
            var restoreConfiguration = new RestoreConfigurationData
            {
                SessionId = Guid.NewGuid(),
                DataVolumeMetadataPath = command.DataVolumeMetadataPath
            };

            var restoreConfigurationPath = Path.Combine( _fileSystemService.GetDataPath(command.DatabaseName), "restore.config");
            // A leftover restore.config from an earlier attempt is removed before the new one is
            // written.
            if (_fileSystemService.FileExists(restoreConfigurationPath))
            {
                _fileSystemService.FileDelete(restoreConfigurationPath);
            }

            try
            {
                _fileSystemService.WriteAllBytes(restoreConfigurationPath, Encoding.UTF8.GetBytes(restoreConfiguration.ToJson()));
                _serviceManager.SendCommand(command.DatabaseName, 128); // SERVICE_CONTROL_AUTORECOVERY 
                WriteOk();

            }
            catch
            {
                // If writing the file or sending the control code fails, the new restore.config is
                // removed and the exception is rethrown.
                if (_fileSystemService.FileExists(restoreConfigurationPath))
                {
                    _fileSystemService.FileDelete(restoreConfigurationPath);
                }
                throw;
            }
            // In batch mode the command returns as soon as the control code is sent, without
            // waiting for the session to appear.
            if (command.BatchMode)
            {
                return;
            }

            Console.Write("waiting for start of restore ");

            // The loop waits 1 second before each check and stops when
            // sessions\restore\<SessionId>.json exists or 30 seconds of wall-clock time have
            // passed, which gives roughly 30 checks.
            var startTime = DateTime.Now;
            var started = false;
            var sessionPath = Path.Combine(_fileSystemService.GetDataPath(command.DatabaseName),
                $"sessions\\restore\\{restoreConfiguration.SessionId}.json");
            do
            {
                await Task.Delay(1000);
                if (_fileSystemService.FileExists(sessionPath))
                {
                    started = true;
                }

                if (started) break;

            }
            while ((DateTime.Now - startTime).TotalSeconds < 30);

            if (!started)
            {
                // A timeout leaves the sent command and restore.config in place; only the log
                // viewer launch is skipped.
                throw new System.TimeoutException("Timeout while waiting for session to start.");
            }
            WriteOk();

            // LogViewer.exe is taken from the application's base directory. For example, database
            // DB1 gives the arguments -d "DB1" -t restore -s followed by the session Guid.
            Process.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LogViewer.exe"),
                $"-d \"{command.DatabaseName}\" -t restore -s {restoreConfiguration.SessionId} ");

        }

        private void EnsureServiceStarted(string databaseName)
        {
            // A running service is left as is and nothing is printed for it.
            if (_serviceManager.IsServiceRunning(databaseName))
            {
                return;
            }
            Console.Write("starting service: ");
            _serviceManager.StartService(databaseName);
            WriteOk();
        }

        private static void WriteOk()
        {

            var currentColor = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.Green;
            Console.Error.WriteLine("OK");
            Console.ForegroundColor = currentColor;
        }
    }
}
