using System;

namespace LORSAVIA.MaxDb.Dbm.Backup
{
    /// <summary>
    /// Lets the database manager take a snapshot as a data backup to the given medium: the backup
    /// is started before the snapshot and finished, as succeeded or failed, when the backup
    /// completes; a recovery from such a backup is started the same way.
    /// </summary>
    public class ExternalBackupController : IDisposable
    {
        private readonly IAuthenticatedDbmSessionProvider _sessionProvider;
        private readonly string _mediumName;
        private bool _running;

        public ExternalBackupController(IAuthenticatedDbmSessionProvider sessionProvider, string mediumName)
        {
            _sessionProvider = sessionProvider;
            _mediumName = mediumName;
        }

        /// <summary>
        /// A backup managed by the database is required when the database defines the medium.
        /// </summary>
        public bool IsDatabaseManagedBackupRequired()
        {
            try
            {
                _sessionProvider.GetSession().SendCommand(string.Format("medium_get {0}", _mediumName));
                return true;
            }
            catch (DbmCommandException ex) when (ex.ErrorId == "ERR_MENOTFOUND")
            {
                return false;
            }
        }

        public void StartExternalBackup()
        {
            _sessionProvider.GetSession().SendCommand(string.Format("backup_start {0} DATA", _mediumName));
            _running = true;
        }

        public void FinishExternalBackup(string externalBackupId)
        {
            _sessionProvider.GetSession().SendCommand(string.Format("backup_finish {0} ExternalBackupID {1}", _mediumName, externalBackupId));
            _running = false;
        }

        public void FailedExternalBackup()
        {
            _sessionProvider.GetSession().SendCommand(string.Format("backup_finish {0} AS FAILED", _mediumName));
            _running = false;
        }

        public void CancelBackup()
        {
            _sessionProvider.GetSession().SendCommand("backup_cancel");
            _running = false;
        }

        public void StartExternalBackupRecovery()
        {
            _sessionProvider.GetSession().SendCommand(string.Format("recover_start {0} DATA", _mediumName));
        }

        /// <summary>
        /// A backup still running is cancelled.
        /// </summary>
        public void Dispose()
        {
            if (_running)
                CancelBackup();
        }
    }
}
