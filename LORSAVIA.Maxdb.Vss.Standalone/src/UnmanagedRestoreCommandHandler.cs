/*
 * Restores data volumes from backup metadata read from a JSON file. The file is sought at a given
 * path, then beside the first data volume, then in the database's data directory, and each file
 * read is deleted. The metadata's volumes are renamed and, when they don't match the current
 * layout, synchronized before snapshot recovery starts through the base class.
 */
using System;
using System.IO;
using System.Linq;
using Common.Logging;
using LORSAVIA.MaxDb.Dbm;
using LORSAVIA.MaxDb.Vss;

internal sealed class UnmanagedRestoreCommandHandler : DataVolumeRestoreBase, ICommandHandler<UnmanagedRestoreCommand>
{
    private readonly IWriterConfigurationService _configurationService;
    private readonly IFileSystemService _fileSystemService;
    private readonly IAuthenticatedSessionSource _authenticatedDbmSessionProvider;
    private readonly ILog _log;

    public UnmanagedRestoreCommandHandler(ILogManager logManager, IFileSystemService fsService, IAuthenticatedSessionSource authenticatedDbmSessionProvider, IWriterConfigurationService writerConfigurationService)
        : base(logManager, authenticatedDbmSessionProvider, writerConfigurationService, fsService)
    {
        _configurationService = writerConfigurationService;
        _fileSystemService = fsService;
        _authenticatedDbmSessionProvider = authenticatedDbmSessionProvider;
        _log = logManager.GetLogger(typeof(BackupCompleteHandler));
    }

    public void Handle(UnmanagedRestoreCommand command)
    {
        string metadataJson = null;

        // The version query runs on every call before any metadata is found; its reply is cleaned
        // as in IdentifyCommandHandler.
        var versionString = _authenticatedDbmSessionProvider.GetSession().SendCommand("db_execute select version from sys.m_database");
        versionString = versionString.Replace("version", string.Empty).Trim();

        // A given path that doesn't exist ends the restore with an error instead of trying other
        // locations; an existing one is deleted right after reading.
        if (command.MetadataPath != null)
        {
            if (!_fileSystemService.FileExists(command.MetadataPath))
            {
                _log.Error(string.Format("Metadata file {0} not found. Please copy this file on node.", command.MetadataPath));
                return;
            }
            metadataJson = File.ReadAllText(command.MetadataPath);
            _fileSystemService.FileDelete(command.MetadataPath);
            _log.Debug(string.Format("File {0} was deleted", command.MetadataPath));
        }

        if (metadataJson == null)
        {
            // Only the first parsed data volume is consulted; an empty volume list skips this
            // location.
            var firstVolume = IdentifyCommandHandler.ReadDataVolumes(_authenticatedDbmSessionProvider.GetSession(), versionString, _log).Select(d => d.Path).FirstOrDefault();
            if (firstVolume != null)
            {
                _log.Debug(string.Format("Searching metadata file in {0} data volume", firstVolume));

                var path = Path.Combine(firstVolume, ".DBBACKUPINF");
                if (_fileSystemService.FileExists(path))
                {
                    metadataJson = File.ReadAllText(path);
                    _fileSystemService.FileDelete(path);
                    _log.Debug("Metadata file was deleted");
                }
            }

            // This file is deleted whenever it exists, but read only when no earlier location
            // produced metadata.
            var dbBackupInfoFile = Path.Combine(_fileSystemService.GetDataPath(_configurationService.DatabaseName), ".DBBACKUPINF");
            if (_fileSystemService.FileExists(dbBackupInfoFile))
            {
                if (metadataJson == null)
                {
                    _log.Debug(string.Format("Searching metadata file in MaxDB data directory: {0}", dbBackupInfoFile));
                    metadataJson = File.ReadAllText(dbBackupInfoFile);
                }
                _fileSystemService.FileDelete(dbBackupInfoFile);
            }
        }

        if (metadataJson != null)
        {
            var backupsInfo = DataVolumesBackupMetaData.FromJson(metadataJson,_configurationService);

            // RenameVolumes receives the variable by ref, so the checks below see any replacement
            // it makes.
            RenameVolumes(ref backupsInfo);

            // On a mismatch, param_startsession is sent before SyncVolumes runs; recovery then
            // starts either way.
            if (!VolumesMatch(backupsInfo, versionString))
            {
                _log.Warn("Existing data partitions size is smaller then size of restoring partition set");
                _authenticatedDbmSessionProvider.GetSession().SendCommand("param_startsession");
                SyncVolumes(backupsInfo, versionString);
            }


            _log.Warn("Wait DataManagers startup");

            StartSnapshotRecovery(backupsInfo);
        }
        else
        {
            _log.Debug("Can't find metadata file.");
        }
    }
}
