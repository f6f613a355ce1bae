/*
 * Overwrites a fixed group of writer settings for one database with the values of the chosen set,
 * then saves them. The settings are read through a WriterSettingsProviderByConfiguration built
 * from the database's configuration. They are edited in place on the object GetSettings returns
 * and written back by calling SaveSettings, with no arguments, on that same provider.
 */
namespace LORSAVIA.MaxDb.Vss.Commands.Configure
{
    using System;
    using Configuration;

    internal class EnableConfigSetCommandHandler : ConsoleCommandHandler<EnableConfigSetCommand>
    {
        private readonly IWriterConfigurationServiceFactory _configurationServiceFactory;

        public EnableConfigSetCommandHandler(IWriterConfigurationServiceFactory configurationServiceFactory)
        {
            _configurationServiceFactory = configurationServiceFactory;
        }

        public override void Handle(EnableConfigSetCommand command)
        {
            var configService = _configurationServiceFactory.GetConfigurationService(command.DatabaseName);
            // No configuration for the database: report it, set exit code -1 and stop without
            // changing anything.
            if (configService == null)
            {
                Console.WriteLine("no configuration found");
                command.ExitCode = -1;
                return;
            }

            var settingsProvider = new WriterSettingsProviderByConfiguration(configService.GetConfiguration());
            var settings = settingsProvider.GetSettings();

            // Only these six values change; every other setting keeps what the configuration held.
            // Both sets take a log backup before the snapshot. The non-default set also backs up
            // logs on completion, sets truncation on completion to Snapshot, copies backup data
            // volumes to the backup medium and enables auto recovery.
            switch (command.ConfigSet)
            {
                case ConfigSet.Default:
                    settings.MediaName = "VSS";
                    settings.EnableAutoRecovery = false;
                    settings.CopyBackupDataVolumeBehaviour = CopyBackupDataVolumeBehaviour.None;
                    settings.LogSettings.BackupBeforeSnapshot = true;
                    settings.LogSettings.BackupOnBackupComplete = false;
                    settings.LogSettings.TruncateOnBackupComplete = LogTruncateMode.None;
                    break;
                case ConfigSet.Veeam:
                    settings.MediaName = "Veeam";
                    settings.EnableAutoRecovery = true;
                    settings.CopyBackupDataVolumeBehaviour = CopyBackupDataVolumeBehaviour.BackupMedium;
                    settings.LogSettings.BackupBeforeSnapshot = true;
                    settings.LogSettings.BackupOnBackupComplete = true;
                    settings.LogSettings.TruncateOnBackupComplete = LogTruncateMode.Snapshot;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            settingsProvider.SaveSettings();
        }
    }
}
