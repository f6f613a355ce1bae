/*
 * Restores data volumes from backup metadata against the database named in the writer
 * configuration. RenameVolumes moves volume files and rewrites their paths in the metadata when
 * the backed-up database name differs, so later comparisons and syncs see the new paths.
 * StartSnapshotRecovery starts external backup recovery for snapshot backups and renames the
 * database. VolumesMatch and SyncVolumes read the current volume layout through
 * IdentifyCommandHandler.ReadDataVolumes. The first compares that layout with the metadata and the
 * second rewrites it through DBM parameter commands.
 */
using System;
using System.Linq;

using Common.Logging;

using LORSAVIA.MaxDb.Dbm;
using LORSAVIA.MaxDb.Dbm.Backup;
using LORSAVIA.MaxDb.Vss;
using LORSAVIA.MaxDb.Vss.Configuration;

internal abstract class DataVolumeRestoreBase
{
  private readonly IWriterConfigurationService writerConfigurationService;
  private readonly IAuthenticatedSessionSource sessionProvider;
  private readonly IFileSystemService fileSystemService;
  private readonly ILog log;

  protected DataVolumeRestoreBase(ILogManager logManager, IAuthenticatedSessionSource sessionProvider, IWriterConfigurationService writerConfigurationService, IFileSystemService fileSystemService)
  {
    this.sessionProvider = sessionProvider;
    this.writerConfigurationService = writerConfigurationService;
    this.fileSystemService = fileSystemService;
    this.log = logManager.GetLogger(typeof(DataVolumeRestoreBase));
  }

  protected void RenameVolumes(ref DataVolumesBackupMetaData data)
  {
    // Names are compared case-sensitively, and when they are equal nothing moves.
    if (data.DatabaseName == this.writerConfigurationService.DatabaseName)
    {
      this.log.Debug("No need to change data volume names");
      return;
    }

    foreach (var volume in data.Volumes)
    {
      // String.Replace swaps every occurrence of the old name. With old "DB1" and new "DB2",
      // "C:\data\DB1\DISKD0001" becomes "C:\data\DB2\DISKD0001".
      var newVolumePath = volume.Path.Replace(data.DatabaseName, this.writerConfigurationService.DatabaseName);

      this.log.Debug(string.Format("Dataname must be changed from {0} at {1} to {2}", volume.Number, volume.Path, newVolumePath));

      // The file is moved before its path is updated. If MoveFile throws, that volume keeps its
      // old path and volumes handled earlier stay renamed.
      this.fileSystemService.MoveFile(volume.Path, newVolumePath);

      volume.Path = newVolumePath;
    }
  }

  protected void StartSnapshotRecovery(DataVolumesBackupMetaData data)
  {
    // Non-snapshot backups return without recovery and without the database rename.
    if (!data.Options.SnapshotBackup)
    {
      this.log.Warn("No need to clear dataname because of backup configuration");
      return;
    }

    ActionWithTimeout.Run(TimeSpan.FromMinutes(10), "CallBadat", () =>
    {
      // The controller is created for the backup's MediaName and disposed inside the timed action.
      using (var externalBackupController = new ExternalBackupController(this.sessionProvider, data.Options.MediaName))
      {
        externalBackupController.StartExternalBackupRecovery();
      }
    });

    if (data.DatabaseName != this.writerConfigurationService.DatabaseName)
    {
      this.log.Debug("Rename database");
      this.sessionProvider.GetSession().SendCommand("param_dbname");
      this.log.Info("Database renamed");
    }

    this.log.Info("Data clearing done");
  }

  /// <summary>
  /// Volumes are matched by number; a backed-up number missing from the current configuration is a
  /// mismatch.
  /// </summary>
  protected bool VolumesMatch(DataVolumesBackupMetaData data, string basePath)
  {
    var currentConfiguration = IdentifyCommandHandler.ReadDataVolumes(this.sessionProvider.GetSession(), basePath, this.log).ToArray();

    // Counts are compared first. After that, every backed-up volume must find a current volume
    // with the same number and equal Path, Size and Type. For example, equal counts with a
    // different size on volume 2 give false.
    if (currentConfiguration.Length != data.Volumes.Length)
    {
      return false;
    }

    foreach (var expectedVolume in data.Volumes)
    {
      var currentVolume = currentConfiguration.FirstOrDefault(v => v.Number == expectedVolume.Number);
      if (currentVolume != null)
      {
        if (currentVolume.Path != expectedVolume.Path)
        {
          return false;
        }

        if (currentVolume.Size != expectedVolume.Size)
        {
          return false;
        }

        if (currentVolume.Type != expectedVolume.Type)
        {
          return false;
        }
      }
      else
      {
        return false;
      }
    }

    return true;
  }

  protected void SyncVolumes(DataVolumesBackupMetaData data, string basePath)
  {
    var currentConfiguration = IdentifyCommandHandler.ReadDataVolumes(this.sessionProvider.GetSession(), basePath, this.log).ToArray();

    if (currentConfiguration.Length > data.Volumes.Length)
    {
      this.log.Debug(string.Format("Remove {0} old volumes", currentConfiguration.Length - data.Volumes.Length));

      // Surplus volumes are chosen by number above the backed-up count. A current layout of 5
      // volumes against a backup of 3 deletes volumes 4 and 5.
      foreach (var volume in currentConfiguration.Where(v => v.Number > data.Volumes.Length))
      {
        this.log.Debug(string.Format("Remove volume {0}", volume.Number));
        this.sessionProvider.GetSession().SendCommand(string.Format("param_voldelete {0}", volume.Number));
      }
    }

    this.log.Debug("Add all volumes");

    foreach (var volume in data.Volumes)
    {
      this.log.Debug(string.Format("Add volume number {0}, size {1}, type {2} at path {3}", volume.Number, volume.Size, volume.Type, volume.Path));
      // Every backed-up volume is sent, including ones that already exist. The number goes in
      // single quotes, the path in double quotes, then type and size.
      this.sessionProvider.GetSession().SendCommand(string.Format("param_volinit '{0}' \"{1}\" {2} {3}", volume.Number, volume.Path, volume.Type, volume.Size));
    }
  }
}
