/*
 * Prepares a session found by id for its snapshot. If LogBackupBeforeSnapshot is set, autolog is
 * ensured on and db_begin is issued before a log backup runs to each log medium. This uses the
 * same autolog and kernel-version handling as at backup completion. Then, for data volume snapshot
 * sessions, it starts the external data backup through the session's controller. Finally it sets
 * SnapshotPrepared, which is skipped if an exception escapes.
 */
using System;
using System.Linq;

using Common.Logging;

using LORSAVIA.MaxDb.Dbm;
using LORSAVIA.MaxDb.Dbm.Backup;
using LORSAVIA.MaxDb.Vss;

internal sealed class PrepareSnapshotHandler : ICommandHandler<PrepareSnapshotCommand>
{
  private readonly IVssBackupSessionManager sessionManager;
  private readonly IAuthenticatedSessionSource sessionProvider;
  private readonly ILog log;

  public PrepareSnapshotHandler(ILogManager logManager, IVssBackupSessionManager sessionManager, IAuthenticatedSessionSource sessionProvider)
  {
    this.sessionManager = sessionManager;
    this.sessionProvider = sessionProvider;
    this.log = logManager.GetLogger(typeof(PrepareSnapshotHandler));
  }

  public void Handle(PrepareSnapshotCommand command)
  {
    var session = this.sessionManager.GetSession(command.SessionId);
    var controller = session.ExternalBackupController as ExternalBackupController;

    if (session.LogBackupBeforeSnapshot)
    {
      // Make log backup before snapshot
      var media = session.LogMedia?.ToArray();

      // A null or empty LogMedia skips the autolog check, db_begin and every log backup.
      if (media != null && media.Any())
      {
        if (this.sessionProvider.GetSession().SendCommand("autolog show").Contains("OFF"))
        {
          this.log.Debug("Autolog is off => turn on");
          this.sessionProvider.GetSession().SendCommand("autolog_on");
        }

        this.sessionProvider.GetSession().SendCommand("db_begin");

        foreach (var m in media)
        {
          this.log.Info(string.Format("Log backup to media {0}", m.Media));

          var autoLogIsDropped = false;
          try
          {
            if (m.Autolog)
            {
              this.log.Debug("Media is configured for autolog");
              var kernelVersion = new Version(this.sessionProvider.GetSession().SendCommand("dbm_getvalue KERNELVERSION"));
              if (kernelVersion < new Version(7, 9, 4, 3))
              {
                this.log.Debug(string.Format("DB kernel version {0} does not support autolog => drop", kernelVersion));
                this.log.Debug("Check if autolog is currently enabled");
                if (this.sessionProvider.GetSession().SendCommand("auto_log_status").Contains("(ON)"))
                {
                  this.log.Debug("Autolog is on => drop");
                  this.sessionProvider.GetSession().SendCommand("autolog_off");
                  autoLogIsDropped = true;
                }
                else
                {
                  this.log.Debug("Autolog is not on => do not drop");
                }
              }
              else
              {
                this.log.Debug(string.Format("DB kernel version {0} supports autolog", kernelVersion));
              }
            }

            this.sessionProvider.GetSession().SendCommand(string.Format("log_full {0}", m.Media));
          }
          catch (DbmCommandException ex)
          {
            // "BACKUP HISTORY" and "too many log entries to ignore" are tolerated and the loop
            // continues. Here the second is logged at Info level. Any other DBM error is rethrown
            // and the snapshot is not prepared.
            this.log.Debug(string.Format("Log backup error ErrorId {0} Errorcode {1}", ex.ErrorId, ex.ErrorCode));
            if (ex.Message.Contains("BACKUP HISTORY"))
            {
              this.log.Info("Log backup skipped because no open BADAT transaction");
            }
            else
            {
              if (ex.Message.Contains("too many log entries to ignore"))
              {
                this.log.Info("Log backup preparation not possible, too many log entries without backup");
              }
              else
              {
                throw;
              }
            }
          }
          finally
          {
            // Autolog is restored only if this iteration dropped it, even after a failed log_full.
            if (autoLogIsDropped)
            {
              this.log.Debug("Create autolog again");
              this.sessionProvider.GetSession().SendCommand("autolog_on");
            }
          }
        }
      }
    }

    if (session.DataVolumeBackup)
    {
      if (session.SnapshotBackup)
      {
        // Latest point to start backup of DATA volumes
        this.log.Info("Call external data backup at writer");

        // Runs only when both DataVolumeBackup and SnapshotBackup are set, under a ten-minute
        // ActionWithTimeout span.
        ActionWithTimeout.Run(TimeSpan.FromMinutes(10), "PrepareSnapshot", () =>
          {
            controller.StartExternalBackup();
            this.log.Info("External data backup started");
          });
      }
      else
      {
        this.log.Info("No snapshot preparation");
      }
    }
    else
    {
      this.log.Debug("No data volume backup to prepare");
    }

    session.State = VssBackupSessionState.SnapshotPrepared;
  }
}
