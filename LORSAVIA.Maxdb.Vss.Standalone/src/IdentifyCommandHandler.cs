/*
 * Builds VSS writer metadata listing the MaxDB files a backup must include. Handle checks the
 * session source is ready, opens one DBM session, and reads the database version. It then declares
 * one database component holding each parsed data volume, and one log component for each log
 * volume on a local path. ReadDataVolumes and ReadFileLogs parse text replies of DBM info commands
 * into records; as lazy iterators they need the session open while enumerated, so Handle consumes
 * them inside its using block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using Common.Logging;
using LORSAVIA.MaxDb.Dbm;
using LORSAVIA.MaxDb.Vss;
using LORSAVIA.Vss;

internal sealed class IdentifyCommandHandler : ICommandHandler<IdentifyCommand>
{
    private readonly IWriterConfigurationService _writerConfigurationService;
    private readonly IFileSystemService _fileSystemService;
    private readonly ILog _log;
    private readonly IAuthenticatedSessionSource _authenticatedDbmSessionProvider;

    public IdentifyCommandHandler(ILogManager logManager, IAuthenticatedSessionSource authenticatedDbmSessionProvider, IWriterConfigurationService writerConfigurationService, IFileSystemService fsService)
    {
        _log = logManager.GetLogger(typeof(IdentifyCommandHandler));
        _authenticatedDbmSessionProvider = authenticatedDbmSessionProvider;
        _writerConfigurationService = writerConfigurationService;
        _fileSystemService = fsService;
    }

    public void Handle(IdentifyCommand command)
    {
        // When authentication failed no session can be opened, so the handler returns without
        // touching the metadata.
        if (!_authenticatedDbmSessionProvider.IsReady())
        {
            _log.Info("Skip sending data because DBM authentication failed");
            return;
        }

        var metadataDocument = command.Metadata;

        using (var dbmSession = _authenticatedDbmSessionProvider.CreateSession())
        {
            var versionString = dbmSession.SendCommand("db_execute select version from sys.m_database");
            versionString = versionString.Replace("version",string.Empty).Trim();

            _log.Debug(string.Format("Version: {0}",versionString));

            // Through the null-conditional calls, a missing metadata document still runs every DBM
            // query and console write; only recording is skipped.
            metadataDocument?.SetRestoreMethod(VssRestoreMethod.Auto, null, VssWriterRestore.Never, false);

            // The data volume loop adds its files under this same DB_ name, so both format strings
            // must stay identical.
            metadataDocument?.AddComponent(VssComponentType.Database, null, string.Format("DB_{0}", _writerConfigurationService.DatabaseName), "DATA", false, true, true, true, VssComponentFlags.BackupRecovery);
        
            foreach (var vol in ReadDataVolumes(dbmSession, versionString, _log).Select(d => d.Path))
            {
                var volPath = Path.GetDirectoryName(vol);
                var volName = Path.GetFileName(vol);
                Console.WriteLine(volName);
                metadataDocument?.AddDatabaseFiles(null, string.Format("DB_{0}", _writerConfigurationService.DatabaseName), volPath, volName, VssFileSpecificationBackupType.Full);
            }

            // Only volumes the file system service reports as local are declared; info log is sent
            // once this loop starts enumerating.
            var localLogVolumes = ReadFileLogs(dbmSession, versionString, _log).Where(vol => _fileSystemService.IsLocalPath(vol.FilePath));

            foreach (var vol in localLogVolumes)
            {
                // Each local log volume gets its own component under logical path LOG; database
                // DB1 and media M1 give DBLOG_DB1_M1, which the file call below must repeat.
                metadataDocument?.AddComponent(VssComponentType.Database, "LOG", string.Format("DBLOG_{0}_{1}", _writerConfigurationService.DatabaseName, vol.Media), string.Format("LOG_{0}", vol.Media),false, true, true, true, VssComponentFlags.BackupRecovery);
                metadataDocument?.AddDatabaseLogFiles("LOG", string.Format("DBLOG_{0}_{1}", _writerConfigurationService.DatabaseName, vol.Media), vol.FilePath, vol.FileName, VssFileSpecificationBackupType.Log);
            }

            _log.Debug(string.Format("Metadata: {0}\n", metadataDocument?.GetAsXml()));
        }
    }

    /// <summary>
    /// Yields one record per well-formed DATA line, splitting on runs of two or more whitespace
    /// characters, so the single space in DATA 1 keeps label and number together. Example: DATA 1,
    /// 1024, F, DISKD0001 separated by wide gaps give number 1, size 1024, type F and DISKD0001
    /// combined with basePath because it is relative.
    /// </summary>
    internal static IEnumerable<DataVolumeInfo> ReadDataVolumes(IDbmSession session, string basePath, ILog log)
    {
        var resultString = session.SendCommand("info data");
        var resultLines = resultString.Split('\n');
        foreach (var resultLine in resultLines)
        {
            if (!resultLine.StartsWith("DATA ")) continue;
            var resultParts = Regex.Split(resultLine, @"\s{2,}").Where(p => !string.IsNullOrWhiteSpace(p)).ToArray();
            // Any field count other than four is logged at debug level and the line skipped.
            if (resultParts.Length != 4)
            {
                log.Debug(string.Format("Misformatted data volume info = {0}", resultLine));
                continue;
            }

            uint volNumber;
            uint volSize;
            char volType;
            string volPath;
            try
            {
                var number = resultParts[0].Trim();
                volNumber = Convert.ToUInt32(number.Replace("DATA ", string.Empty));
                volSize = Convert.ToUInt32(resultParts[1].Trim());
                volType = resultParts[2].Trim()[0];
                volPath = resultParts[3].Trim();
                if (!Path.IsPathRooted(volPath))
                {
                    volPath = Path.Combine(basePath, volPath);
                }
            }
            catch (Exception e)
            {
                log.Warn(string.Format("Unable to parse size for '{0}' data volume", e.Message));
                continue;
            }

            yield return new DataVolumeInfo { Number = volNumber, Size = volSize, Type = volType, Path = volPath };
        }
    }

    /// <summary>
    /// Considers only lines containing one of two marker strings, the second also setting Autolog.
    /// For a line of media M, a tab, path P, then the end marker, it yields media M and P split
    /// into directory and file name, after combining a relative P with basePath. Lines lacking the
    /// tab, or the end marker after it, are logged as errors and skipped.
    /// </summary>
    internal static IEnumerable<FileLogInfo> ReadFileLogs(IDbmSession session, string basePath, ILog log)
    {
        var resultString = session.SendCommand("info log");
        var resultLines = resultString.Split('\n').Where(s => s.Contains(ResourceStrings.fk(-1136128764)) || s.Contains(ResourceStrings.fk(-1136128749)));
        foreach (var resultLine in resultLines)
        {
            var mediaEnd = resultLine.IndexOf('\t');
            if (mediaEnd == -1)
            {
                log.Error(string.Format(ResourceStrings.fk(-1136128515), resultLine));
                continue;
            }

            var media = resultLine.Substring(0, mediaEnd);
            log.Debug(string.Format(ResourceStrings.fk(-1136128552), media));

            var pathEnd = resultLine.IndexOf(ResourceStrings.fk(-1136128584), mediaEnd, StringComparison.Ordinal);
            if (pathEnd == -1)
            {
                log.Error(string.Format(ResourceStrings.fk(-1136128515), resultLine));
                continue;
            }

            // The substring starts at the tab itself, so trimming spaces and tabs removes it along
            // with padding.
            var logPath = resultLine.Substring(mediaEnd, pathEnd - mediaEnd).Trim(' ', '\t');
            if (!Path.IsPathRooted(logPath))
            {
                logPath = Path.Combine(basePath, logPath);
            }

            log.Debug(string.Format(ResourceStrings.fk(-1136128629), media, logPath));

            yield return new FileLogInfo
            {
                Media = media,
                Autolog = resultLine.Contains(ResourceStrings.fk(-1136128749)),
                FilePath = Path.GetDirectoryName(logPath),
                FileName = Path.GetFileName(logPath)
            };
        }
    }

}
