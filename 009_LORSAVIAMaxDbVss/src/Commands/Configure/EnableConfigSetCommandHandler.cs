namespace LORSAVIA.MaxDb.Vss.Commands.Configure
{
    using System;
    using Configuration;

    /// <summary>
    /// Overwrites one fixed group of writer settings with a preset. Other settings stay as they
    /// are.
    /// </summary>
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
            if (configService == null)
            {
                Console.WriteLine("no configuration found");
                command.ExitCode = -1;
                return;
            }

            var osConfig = new WriterSettingsProviderByConfiguration(configService.GetConfiguration());
            var config = osConfig.GetSettings();

            switch (command.ConfigSet)
            {
                case ConfigSet.Default:
                    // Plain VSS snapshots with log backup before the snapshot only. No
                    // autorecovery, no volume copy and no log truncation.
                    config.MediaName = "VSS";
                    config.EnableAutoRecovery = false;
                    config.CopyBackupDataVolumeBehaviour = CopyBackupDataVolumeBehaviour.None;
                    config.LogSettings.BackupBeforeSnapshot = true;
                    config.LogSettings.BackupOnBackupComplete = false;
                    config.LogSettings.TruncateOnBackupComplete = LogTruncateMode.None;
                    break;
                case ConfigSet.Veeam:
                    // Enables autorecovery, copies data volumes to the backup medium, and backs up
                    // and truncates the log when the backup completes.
                    config.MediaName = "Veeam";
                    config.EnableAutoRecovery = true;
                    config.CopyBackupDataVolumeBehaviour = CopyBackupDataVolumeBehaviour.BackupMedium;
                    config.LogSettings.BackupBeforeSnapshot = true;
                    config.LogSettings.BackupOnBackupComplete = true;
                    config.LogSettings.TruncateOnBackupComplete = LogTruncateMode.Snapshot;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            osConfig.SaveSettings();
        }
    }
}
