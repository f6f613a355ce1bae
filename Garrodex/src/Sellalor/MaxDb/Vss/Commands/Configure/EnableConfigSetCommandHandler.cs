/*
 * Applies one of three named presets to the writer settings of a database. It gets the database's
 * configuration service, wraps that configuration in a settings provider, and overwrites the
 * preset fields on the settings object the provider returns. It then saves through the same
 * provider. A missing configuration is reported with exit code -1 instead of an exception, and
 * nothing is written.
 */
using System;
using System.Threading.Tasks;

namespace Sellalor.MaxDb.Vss.Commands.Configure
{
    internal class EnableConfigSetCommandHandler : ConsoleCommandHandler<EnableConfigSetCommand>
    {
        private readonly IWriterConfigurationServiceFactory _configurationServiceFactory;

        public EnableConfigSetCommandHandler(IWriterConfigurationServiceFactory configurationServiceFactory)
        {
            _configurationServiceFactory = configurationServiceFactory;
        }

        /// <summary>
        /// Each preset overwrites the same seven settings; settings outside these are left as they
        /// are.
        /// </summary>
        public override Task HandleAsync(EnableConfigSetCommand command)
        {
            var configService = _configurationServiceFactory.GetConfigurationService(command.DatabaseName);
            // A null service means no configuration exists for the named database, so the method
            // returns a completed task before any settings object is built.
            if(configService == null)
            {
                Console.WriteLine("no configuration found");
                command.ExitCode = -1;
                return Task.CompletedTask;
            }

            var settingsProvider = new Vss.Configuration.WriterSettingsProviderByConfiguration(configService.GetConfiguration());
            // This object is edited in place below, and the changes are persisted by the later
            // SaveSettings call on the same provider.
            var settings = settingsProvider.GetSettings();

            switch (command.ConfigSet)
            {
                // Veeam and AzureBackup differ only in the media name and in
                // BackupOnBackupComplete (true only for Veeam).
                case ConfigSet.Veeam:
                    settings.MediaName = "Veeam";
                    settings.EnableAutoRecovery = true;
                    settings.CopyBackupDataVolumeBehaviour = CopyBackupDataVolumeBehaviour.EnableIfAutoRecoveryEnabled;
                    settings.LogSettings.BackupBeforeSnapshot = true;
                    settings.LogSettings.BackupOnBackupComplete = true;
                    settings.LogSettings.TruncateOnBackupComplete = LogTruncateMode.OnlyCurrentSegment;
                    break;
                case ConfigSet.AzureBackup:
                    settings.MediaName = "AzureBackup";
                    settings.EnableAutoRecovery = true;
                    settings.CopyBackupDataVolumeBehaviour = CopyBackupDataVolumeBehaviour.EnableIfAutoRecoveryEnabled;
                    settings.LogSettings.BackupBeforeSnapshot = true;
                    settings.LogSettings.BackupOnBackupComplete = false;
                    settings.LogSettings.TruncateOnBackupComplete = LogTruncateMode.OnlyCurrentSegment;
                    break;
                // Default turns auto recovery and the data volume copy off and waits for a log
                // backup before truncating.
                case ConfigSet.Default:
                    settings.MediaName = "VSS";
                    settings.EnableAutoRecovery = false;
                    settings.CopyBackupDataVolumeBehaviour = CopyBackupDataVolumeBehaviour.Disable;
                    settings.LogSettings.BackupBeforeSnapshot = true;
                    settings.LogSettings.BackupOnBackupComplete = false;
                    settings.LogSettings.TruncateOnBackupComplete = LogTruncateMode.WaitForLogBackup;
                    break;
                // A ConfigSet value with no case, such as an undefined integer cast to the enum,
                // throws before SaveSettings, so the stored settings stay as they were.
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Reached only after one of the three preset cases has run; the work is synchronous,
            // so a completed task is returned.
            settingsProvider.SaveSettings();

            return Task.CompletedTask;
        }
    }
}
