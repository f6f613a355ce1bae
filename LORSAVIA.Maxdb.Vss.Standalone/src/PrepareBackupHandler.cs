/*
 * Builds and registers a backup session for a prepare-backup command from the writer
 * configuration, the command's writer and components, and the database's backup history. When no
 * DBM credentials are available it logs a warning and returns without creating a session. The
 * backup history is fetched once and the same text is passed to both readers for data volumes and
 * file logs. Log media are then narrowed by the configured media names and by components selected
 * as log media. When a copy-backup settings component is selected, the handler chooses between
 * data-volume and snapshot-managed backup and writes JSON metadata into that component for the
 * restore.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Common.Logging;
using JetBrains.Annotations;
using LORSAVIA.MaxDb.Dbm.Backup;
using LORSAVIA.MaxDb.Vss;
using LORSAVIA.MaxDb.Vss.Configuration;
using LORSAVIA.Vss;

#endregion

internal sealed class PrepareBackupHandler : ICommandHandler<PrepareBackupCommand>
{
    #region Fields

    private readonly IWriterConfigurationService _ConfigurationService;

    private readonly IAuthenticatedSessionSource _DbmSessionProvider;

    private readonly IVssBackupSessionManager _SessionManager;

    private readonly ILog _Log;

    #endregion

    #region Constructors and Destructors

    public PrepareBackupHandler([NotNull] ILogManager logManager,
        [NotNull] IAuthenticatedSessionSource dbmSessionProvider, [NotNull] IVssBackupSessionManager sessionManager,
        [NotNull] IWriterConfigurationService configurationService)
    {
        this._Log = logManager.GetLogger<PrepareBackupHandler>();
        this._DbmSessionProvider = dbmSessionProvider;
        this._SessionManager = sessionManager;
        this._ConfigurationService = configurationService;
    }

    #endregion

    #region Public Methods and Operators

    public void Handle([NotNull] PrepareBackupCommand command)
    {
        // In this case no session is created for the command's id.
        if (!this._DbmSessionProvider.IsReady())
        {
            this._Log.Warn(m => m("Skipping backup. DBM credentials are empty."));
            return;
        }

        // The session is created and marked New first; every later step fills it in place.
        var backupSession = this._SessionManager.CreateSession(command.SessionId);
        backupSession.State = VssBackupSessionState.New;
        backupSession.DatabaseName = this._ConfigurationService.DatabaseName;

        // Component mode reflects whether the requester selected components, and it gates all
        // per-component handling below.
        backupSession.ComponentMode = command.Writer.AreComponentsSelected();

        backupSession.CopyBackupDataVolumeBehaviour =
            this._ConfigurationService.Settings.CopyBackupDataVolumeBehaviour;
        // The same history text is used for reading both data volumes and file logs, so only one
        // history command is sent for it.
        var databaseBackupHistory =
            this._DbmSessionProvider.GetSession().SendCommand(@"backup_history_list full -d 1");
        // removing command echo
        databaseBackupHistory =
            databaseBackupHistory.Replace(@"backup_history_list full -d 1", string.Empty).Trim();
        this._Log.Debug(m => m("History: {0}", databaseBackupHistory));

        // Media names
        var logSettings = this._ConfigurationService.Settings.LogSettings ??
                          new WriterLogSettings { BackupBeforeSnapshot = true, BackupOnBackupComplete = true };

        backupSession.LogTruncateMode = logSettings.TruncateOnBackupComplete;

        // The loop only logs each component's options and status and changes nothing on the
        // session.
        if (backupSession.ComponentMode)
        {
            foreach (var component in command.WriterComponents.Components)
            {
                if (component.BackupOptions != null)
                {
                    this._Log.Debug(m => m("Component {0} backup options: {1}", component.ComponentName,
                        component.BackupOptions));
                }

                this._Log.Debug(
                    m => m("Component {0} is removable {1}", component.ComponentName, component.BackupSucceeded));
            }
        }

        // Media
        backupSession.DataVolumes = IdentifyCommandHandler.ReadDataVolumes(this._DbmSessionProvider.GetSession(),
            databaseBackupHistory, this._Log);
        backupSession.BackupType = command.Writer.GetBackupType();

        backupSession.LogMedia =
            new List<FileLogInfo>(IdentifyCommandHandler.ReadFileLogs(this._DbmSessionProvider.GetSession(),
                databaseBackupHistory, this._Log));

        // MediaName is split on semicolons, so "A;B" keeps only log media whose Media equals A or
        // B exactly; a blank value keeps all of them.
        if (!string.IsNullOrWhiteSpace(logSettings.MediaName))
        {
            var mediaNames = logSettings.MediaName.Split(';');

            backupSession.LogMedia =
                new List<FileLogInfo>(backupSession.LogMedia.Where(it => mediaNames.Contains(it.Media)));
        }

        // Media selected in component mode
        if (backupSession.ComponentMode && command.WriterComponents != null)
        {
            // Each selected log component is mapped to a medium name by removing every
            // "<database>_" occurrence from its name, so "DB_LOG1" becomes "LOG1" for database DB,
            // and that medium is dropped from the list.
            var removableLogs = command.WriterComponents.Components.Where(it =>
                it.LogicalPath != null && it.LogicalPath.Contains("Log_Backups_Media"));

            // Each lookup runs lazily against the current LogMedia while the loop removes items,
            // so a medium named by two components is found and removed only once.
            foreach (var media in removableLogs
                .Select(it => it.ComponentName.Replace($"{this._ConfigurationService.DatabaseName}_", string.Empty))
                .Select(logName => backupSession.LogMedia.FirstOrDefault(it => it.Media == logName))
                .Where(it => it != null))
            {
                this._Log.Debug(m => m("Skipping selected media: {0}", media.Media));
                backupSession.LogMedia.Remove(media);
            }
        }

        // Both log backup flags are set only when at least one log medium remains; otherwise they
        // keep their defaults.
        if (backupSession.LogMedia.Any())
        {
            backupSession.LogBackupBeforeSnapshot = logSettings.BackupBeforeSnapshot;
            backupSession.LogBackupOnBackupComplete = logSettings.BackupOnBackupComplete;
        }

        // The controller is stored on the session and used below to decide whether
        // snapshot-managed backup is needed.
        var externalBackupController = new ExternalBackupController(this._DbmSessionProvider,
            this._ConfigurationService.Settings.MediaName);

        backupSession.ExternalBackupController = externalBackupController;
        backupSession.BackupMedia = this._ConfigurationService.Settings.MediaName;

        // The component is looked up even outside component mode, but it is used only when
        // component mode is on.
        var componentWithCopyBackupSettings = command.WriterComponents?.Components.FirstOrDefault(
            it => it.ComponentName.Contains("CopyBackupSettings"));

        if (backupSession.ComponentMode && componentWithCopyBackupSettings != null)
        {
            backupSession.DataVolumeBackup = true;

            // Do not backup data volumes on differential backup
            if (backupSession.BackupType == VssBackupType.IncrementalDatabase &&
                backupSession.CopyBackupDataVolumeBehaviour ==
                CopyBackupDataVolumeBehaviour.SnapshotAndDatabaseManaged)
            {
                // On this path no metadata is written to the component either.
                this._Log.Debug("Skipping data volume backup on differential backup.");

                backupSession.DataVolumeBackup = false;
            }
            else
            {
                // The controller query is bounded to one minute, and SnapshotBackup is set only
                // when it reports that database-managed backup is required.
                ActionWithTimeout.Run(TimeSpan.FromMinutes(1), "database is to be snapshot managed", () => // 1 minute
                        {
                            if (!externalBackupController
                                .IsDatabaseManagedBackupRequired())
                            {
                                return;
                            }

                            this._Log.Debug("Snapshot managed.");

                            backupSession.SnapshotBackup = true;
                        });

                // The restore reads the data volumes and the backup options back from this component.
                backupSession.DataVolumesMetadata = new DataVolumesBackupMetaData { DatabaseName = backupSession.DatabaseName, Volumes = backupSession.DataVolumes.ToArray(), Options = { MediaName = backupSession.BackupMedia, SnapshotBackup = backupSession.SnapshotBackup } }.ToJson();
                // The metadata captures SnapshotBackup as decided by the timed check, so it must
                // be built after that check.
                componentWithCopyBackupSettings.BackupMetadata = backupSession.DataVolumesMetadata;
            }
        }

        // Prepared is set last, so a failure above leaves the session New.
        backupSession.State = VssBackupSessionState.Prepared;

        this._Log.Debug(m => m("Prepared new backup session {0}: {1}", command.SessionId, backupSession.TraceToLog()));
    }

    #endregion
}
