/*
 * Applies one of three preset groups of writer settings to a database's configuration, chosen by
 * the command's ConfigSet. It gets the configuration service for the named database, wraps its
 * configuration in a settings provider, changes the settings object that provider returns, then
 * calls SaveSettings on that same provider.
 */
using System;
using System.Threading.Tasks;
using Garrodex.MaxDb.Vss.Configuration;

namespace Garrodex.MaxDb.Vss.Commands.Configure
{
    class EnableConfigSetCommandHandler : ConsoleCommandHandler<EnableConfigSetCommand>
    {
        private readonly IWriterConfigurationServiceFactory _configurationServiceFactory;

        public EnableConfigSetCommandHandler(IWriterConfigurationServiceFactory configurationServiceFactory)
        {
            _configurationServiceFactory = configurationServiceFactory;
        }
        /// <summary>
        /// The method is not async, so an exception from the lookup, the switch or the save is
        /// thrown straight to the caller rather than returned in a faulted task.
        /// </summary>
        public override Task HandleAsync(EnableConfigSetCommand command)
        {

            var service = _configurationServiceFactory.GetConfigurationService(command.DatabaseName);

            // Sets exit code -1 instead of throwing when the database has no configuration.
            if (service == null)
            {
                Console.WriteLine("no configuration found");
                command.ExitCode = -1;
                return Task.CompletedTask;
            }

            // GetSettings and SaveSettings are both called on this one provider instance, so the
            // edits below and the save go through the same object.
            var provider = new WriterSettingsProviderByConfiguration(service.GetConfiguration());
            var settings = provider.GetSettings();

            // Veeam and AzureBackup differ only in the media name and whether logs are backed up
            // on backup complete.
            switch (command.ConfigSet)
            {
                case ConfigSet.Veeam:
                    settings.MediaName = "Veeam";
                    settings.EnableAutoRecovery = true;
                    settings.CopyBackupDataVolumeBehaviour = CopyBackupDataVolumeBehaviour.WriteMetadataOnBackupComplete;
                    settings.LogSettings.BackupBeforeSnapshot = true;
                    settings.LogSettings.BackupOnBackupComplete = true;
                    settings.LogSettings.TruncateOnBackupComplete = LogTruncateMode.Truncate;
                    break;
                case ConfigSet.AzureBackup:
                    settings.MediaName = "AzureBackup";
                    settings.EnableAutoRecovery = true;
                    settings.CopyBackupDataVolumeBehaviour = CopyBackupDataVolumeBehaviour.WriteMetadataOnBackupComplete;
                    settings.LogSettings.BackupBeforeSnapshot = true;
                    settings.LogSettings.BackupOnBackupComplete = false;
                    settings.LogSettings.TruncateOnBackupComplete = LogTruncateMode.Truncate;
                    break;
                // Default turns autorecovery off and retains logs.
                case ConfigSet.Default:
                    settings.MediaName = "VSS";
                    settings.EnableAutoRecovery = false;
                    settings.CopyBackupDataVolumeBehaviour = CopyBackupDataVolumeBehaviour.None;
                    // BackupBeforeSnapshot is true in all three sets, so applying any set turns it
                    // on and none turns it off.
                    settings.LogSettings.BackupBeforeSnapshot = true;
                    settings.LogSettings.BackupOnBackupComplete = false;
                    settings.LogSettings.TruncateOnBackupComplete = LogTruncateMode.Retain;
                    break;
                // Reached for any ConfigSet value other than the three handled here, such as an
                // integer cast to the enum.
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Settings are written back only after one set was applied; an unknown value throws
            // before saving.
            provider.SaveSettings();

            return Task.CompletedTask;
        }
    }
}
