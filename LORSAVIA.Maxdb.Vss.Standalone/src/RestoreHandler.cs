/*
 * Creates a restore session for a pre-restore command and checks whether the database's current
 * data volumes match those recorded in the backup history. In component mode the volume metadata
 * is read from the copy-backup settings component, and the handler stops when that component is
 * absent. When the volumes do not match, the handler sends a catalog recreation command through
 * DBM. Only in component mode does it then synchronize the volumes to the recorded metadata.
 */
#region

using System.Linq;
using Common.Logging;
using JetBrains.Annotations;
using LORSAVIA.MaxDb.Dbm;
using LORSAVIA.MaxDb.Vss;
using LORSAVIA.Vss;

#endregion

internal sealed class RestoreHandler : DataVolumeRestoreBase, ICommandHandler<PreRestoreCommand>
{
    #region Fields

    private readonly IAuthenticatedSessionSource _DbmSessionProvider;

    private readonly IVssRestoreSessionManager _SessionManager;

    private readonly IWriterConfigurationService _ConfigurationService;

    private readonly ILog log;

    #endregion

    #region Constructors and Destructors

    public RestoreHandler([NotNull] ILogManager logManager, [NotNull] IAuthenticatedSessionSource dbmSessionProvider,
        [NotNull] IVssRestoreSessionManager sessionManager, [NotNull] IWriterConfigurationService configurationService, [NotNull] IFileSystemService fileSystemService)
        : base(logManager, dbmSessionProvider, configurationService, fileSystemService)
    {
        this._DbmSessionProvider = dbmSessionProvider;
        this._SessionManager = sessionManager;
        this._ConfigurationService = configurationService;
        // The logger is obtained for the BackupCompleteHandler type, so this handler's entries
        // appear under that name.
        this.log = logManager.GetLogger<BackupCompleteHandler>();
    }

    #endregion

    #region Public Methods and Operators

    public void Handle(PreRestoreCommand command)
    {
        // Create new restore session
        var restoreSession = this._SessionManager.CreateSession(command.SessionId);
        restoreSession.ComponentMode = command.Writer.AreComponentsSelected();

        // Data volume restores
        if (restoreSession.ComponentMode)
        {
            var dataVolumeComponent = command.WriterComponents?.Components?.FirstOrDefault(
                it =>
                    it.ComponentName.Contains("CopyBackupSettings"));

            if (dataVolumeComponent != null)
            {
                restoreSession.DataVolumeBackup = true;
                restoreSession.DataVolumesMetadata =
                    DataVolumesBackupMetaData.FromJson(dataVolumeComponent.BackupMetadata, this._ConfigurationService);
            }
        }

        // Outside component mode the check continues with whatever DataVolumesMetadata the new
        // session already holds, because no component has supplied it.
        if (restoreSession.ComponentMode && !restoreSession.DataVolumeBackup)
        {
            // Nothing to do
            return;
        }

        // Check media space
        var databaseBackupHistory =
            this._DbmSessionProvider.GetSession().SendCommand(@"backup_history_list full -d 1");

        // Remove verbose from answer
        databaseBackupHistory =
            databaseBackupHistory.Replace(@"backup_history_list full -d 1", string.Empty).Trim();
        // Matching volumes end the handler without sending any further DBM command.
        if (this.VolumesMatch(restoreSession.DataVolumesMetadata, databaseBackupHistory))
        {
            return;
        }

        this.log.Info("Not enough disk space available. Running catalog recreation.");
        this._DbmSessionProvider.GetSession().SendCommand("recover_cata");

        // Outside component mode only the catalog recreation runs.
        if (!restoreSession.ComponentMode)
        {
            // Without components we can not create volumes.
            return;
        }

        this.SyncVolumes(restoreSession.DataVolumesMetadata, databaseBackupHistory);
    }

    #endregion
}
