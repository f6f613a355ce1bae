/*
 * Closes the backup session looked up by command.SessionId and works on that shared session object
 * throughout. First it decides whether the backup succeeded, which depends on the writer
 * components in component mode. Snapshot sessions then have their external controller finished or
 * failed. On success, local log files may be deleted according to LogTruncateMode, and a log
 * backup may run to each log medium. Every DBM command fetches its session again from
 * sessionProvider. The state is set to BackupComplete last, so any exception that escapes leaves
 * the old state in place.
 */
using System;
using System.Linq;

using Common.Logging;

using LORSAVIA.MaxDb.Dbm;
using LORSAVIA.MaxDb.Dbm.Backup;
using LORSAVIA.MaxDb.Vss;
using LORSAVIA.MaxDb.Vss.Configuration;
using LORSAVIA.Vss;

/// <summary>
/// Ends a backup session: finishes or fails the external data backup, optionally deletes local log
/// files and runs a final log backup, then marks the session BackupComplete.
/// </summary>
internal sealed class BackupCompleteHandler : ICommandHandler<BackupCompleteCommand>
{
  private readonly IFileSystemService fileSystemService;
  private readonly IVssBackupSessionManager sessionManager;
  private readonly IAuthenticatedSessionSource sessionProvider;
  private readonly ILog log;

  public BackupCompleteHandler(ILogManager logManager, IFileSystemService fileSystemService, IVssBackupSessionManager sessionManager, IAuthenticatedSessionSource sessionProvider)
  {
    this.fileSystemService = fileSystemService;
    this.sessionManager = sessionManager;
    this.sessionProvider = sessionProvider;
    this.log = logManager.GetLogger(typeof(BackupCompleteHandler));
  }

  public void Handle(BackupCompleteCommand command)
  {
    var session = this.sessionManager.GetSession(command.SessionId);
    var controller = session.ExternalBackupController as ExternalBackupController;

    this.log.Info("Complete backup");

    // Starts false and only becomes true in component mode if at least one component whose name
    // contains "SDB" reports success. Outside component mode it is always true. For example, "SDB"
    // failed and "FILES" succeeded gives false.
    var backupSucceded = false;

    if (session.ComponentMode)
    {
      foreach (var writerComponent in command.WriterComponents.Components)
      {
        if (writerComponent.BackupOptions != null)
        {
          foreach (var backupOption in writerComponent.BackupOptions)
          {
            this.log.Debug(string.Format("Writer component {0} has backup option {1}", writerComponent.ComponentName, backupOption));
          }
        }

        this.log.Debug(string.Format("Writer component {0} has backup state {1}", writerComponent.ComponentName, writerComponent.BackupSucceeded));

        if (writerComponent.ComponentName.Contains("SDB") && writerComponent.BackupSucceeded)
        {
          backupSucceded = true;
        }
      }
    }
    else
    {
      backupSucceded = true;
    }

    if (session.SnapshotBackup)
    {
      if (backupSucceded)
      {
        this.log.Info("Call external backup finish");
        // Both branches wrap the controller call in ActionWithTimeout.Run with a ten-minute span
        // and the same "CompleteSnapshot" label. Only the finish call passes the session id.
        ActionWithTimeout.Run(TimeSpan.FromMinutes(10), "CompleteSnapshot", () =>
        {
          controller.FinishExternalBackup(command.SessionId.ToString());
          this.log.Info("Call external backup finish finished");
        });
      }
      else
      {
        this.log.Info("Call failed external backup");

        ActionWithTimeout.Run(TimeSpan.FromMinutes(10), "CompleteSnapshot", () =>
        {
          controller.FailedExternalBackup();
          this.log.Info("Call failed external backup finished");
        });
      }
    } 
    else
    {
      this.log.Info("No snapshot backup to complete");
    }

    // Deletion needs success and a mode other than None. Always deletes for any backup type, while
    // FullBackupOnly deletes only after a FullBackup. For example, a Copy backup with
    // FullBackupOnly deletes nothing.
    if (backupSucceded && session.LogTruncateMode != LogTruncateMode.None)
    {
      if (session.LogTruncateMode == LogTruncateMode.Always || (session.BackupType == VssBackupType.FullBackup && session.LogTruncateMode == LogTruncateMode.FullBackupOnly))
      {
        this.log.Info("Clear local evidence according to configuration");

        // Only log media whose FilePath the file system service reports as local are considered.
        // Each of them becomes the array of matching files returned by FindFiles.
        foreach (var media in session.LogMedia.Where(l => this.fileSystemService.IsLocalPath(l.FilePath)).Select(this.FindFiles))
        {
          if (!media.Any())
          {
            this.log.Info("Nothing to clear. No media found");
          }

          foreach (var file in media)
          {
            this.log.Debug(string.Format("Clear evidence file {0}", file));

            // An IOException is logged as a warning and deletion carries on with the next file.
            // Any other exception type stops the handler before the state is set.
            try
            {
              this.fileSystemService.FileDelete(file);
            }
            catch (System.IO.IOException ex)
            {
              this.log.Warn(string.Format("Error while clearing evidence {0}, error {1}", file, ex.Message), ex.InnerException);
            }
          }
        }
      }
    }

    // Runs whether or not backupSucceded is true. A null or empty LogMedia skips it, including the
    // autolog check and db_begin.
    if (session.LogBackupOnBackupComplete)
    {
      var media = session.LogMedia?.ToArray();
      if (media != null && media.Any())
      {
        // Autolog is switched on when the "autolog show" reply contains "OFF", and this happens
        // before db_begin and the per-medium backups.
        if (this.sessionProvider.GetSession().SendCommand("autolog show").Contains("OFF"))
        {
          this.log.Debug("Autolog is off => turn on");
          this.sessionProvider.GetSession().SendCommand("autolog_on");
        }

        this.sessionProvider.GetSession().SendCommand("db_begin");

        foreach (var m in media)
        {
          this.log.Info(string.Format("Log backup to media {0}", m.Media));

          bool autoLogIsDropped = false;
          try
          {
            if (m.Autolog)
            {
              this.log.Debug("Media is configured for autolog");
              var kernelVersion = System.Version.Parse(this.sessionProvider.GetSession().SendCommand("dbm_getvalue KERNELVERSION"));
              if (kernelVersion < new System.Version(7, 9, 4, 3))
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
            // A "BACKUP HISTORY" message is logged as a skip and a "too many log entries to
            // ignore" message as a warning, and the loop goes on to the next medium. Any other DBM
            // error is rethrown, which ends the loop, but the finally block still runs first.
            this.log.Debug(string.Format("Log backup error ErrorId {0} Errorcode {1}", ex.ErrorId, ex.ErrorCode));
            if (ex.Message.Contains("BACKUP HISTORY"))
            {
              this.log.Info("Log backup skipped because no open BADAT transaction");
            }
            else
            {
              if (ex.Message.Contains("too many log entries to ignore"))
              {
                this.log.Warn("Log backup not possible, too many log entries without backup");
              }
              else
              {
                throw;
              }
            }
          }
          finally
          {
            // Autolog is switched back on only when this iteration switched it off, even if
            // log_full threw.
            if (autoLogIsDropped)
            {
              this.log.Debug("Create autolog again");
              this.sessionProvider.GetSession().SendCommand("autolog_on");
            }
          }
        }
      }
    }

    // Reached only if no exception escaped the steps above.
    session.State = VssBackupSessionState.BackupComplete;
  }

  private string[] FindFiles(FileLogInfo mediaInfo)
  {
    // The pattern is FileName followed by "*", so "SAVELOG" becomes "SAVELOG*" inside FilePath.
    return this.fileSystemService.GetFiles(mediaInfo.FilePath, mediaInfo.FileName + @"*").ToArray();
  }
}
