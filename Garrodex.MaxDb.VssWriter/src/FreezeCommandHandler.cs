using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Garrodex.MaxDb.Vss;
using Garrodex.MaxDb.Vss.Session;
using Garrodex.Vss;
using Microsoft.Extensions.Logging;

/// <summary>
/// Handles the Freeze command — writing the autorecovery files before the freeze.
/// </summary>
internal sealed class FreezeCommandHandler : IAsyncCommandHandler<FreezeCommand>
{
    private readonly ILogger _logger;
    private readonly IFileSystemService _fileSystemService;
    private readonly IVssBackupSessionManager _sessionManager;
    private readonly IAsyncCommandHandler<FreezeCommand> _inner;

    public FreezeCommandHandler(
        ILogger logger,
        IFileSystemService fileSystemService,
        IVssBackupSessionManager sessionManager,
        IAsyncCommandHandler<FreezeCommand> inner)
    {
        _logger = logger;
        _fileSystemService = fileSystemService;
        _sessionManager = sessionManager;
        _inner = inner;
    }

    public async ValueTask HandleAsync(FreezeCommand command)
    {
        var session = _sessionManager.GetRequiredSession(command.SessionId);

        // Without auto recovery the freeze is passed on straight away and no recovery files are
        // touched.
        if (!session.WriterSettings.EnableAutoRecovery)
        {
            // AutoRecovery not needed: just complete the Freeze
            await _inner.HandleAsync(command);
            return;
        }

        // AutoRecovery requested: Before triggering autorecovery (Freeze), create dummy .chk and .xml files

        if (!session.DataVolumeBackup)
        {
            // Backup of logvolume only: autorecovery is not permitted or needed
            _logger.LogDebug("No file-backup: skipping AutoRecovery");
            await _inner.HandleAsync(command).ConfigureAwait(false);
            return;
        }

        // A copy backup that must confirm recovery itself would otherwise leave the database
        // recovering on its own, with no log backup to follow.
        if (session != null && session.BackupType == VssBackupType.VSS_BT_COPY &&
            session.CopyBackupAutoRecoveryBehaviour == CopyBackupAutoRecoveryBehaviour.ConfirmRecoveryCompleted)
        {
            // Copy backup without log backup: don't initiate automatic recovery
            _logger.LogDebug("Copy backup without log backup: skipping AutoRecovery");
            await _inner.HandleAsync(command).ConfigureAwait(false);
            return;
        }

        var chkFile = Path.Combine(_fileSystemService.GetDataPath(session.DatabaseName), "RECOV.chk");
        // The check file is created empty only when it is missing, so an existing file keeps its
        // contents.
        if (!_fileSystemService.FileExists(chkFile))
        {
            _logger.LogDebug("writing autorecovery-chk-file");
            _fileSystemService.WriteAllBytes(chkFile, []);
        }

        // A null volume list becomes an empty array, which skips the xml files below.
        var dataVolumes = session.DataVolumes?.ToArray() ?? [];

        if (session.DataVolumesMetadata != null && dataVolumes.Length > 0)
        {
            // Pass the complete source configuration to the autorecovery.
            var xmlMetadataContent = Encoding.UTF8.GetBytes(session.DataVolumesMetadata);

            // First the xml file beside the first data volume
            var hsXmlFile = Path.Combine(Path.GetDirectoryName(dataVolumes.First().Path)!,
                "hot_standby.xml");
            
            _logger.LogDebug("writing old format autorecovery-xml-file: {xmlfile}",hsXmlFile);
            // Any existing file is deleted first so the new metadata replaces it completely.
            if (_fileSystemService.FileExists(hsXmlFile))
            {
                _fileSystemService.FileDelete(hsXmlFile);
            }

            _fileSystemService.WriteAllBytes(hsXmlFile, xmlMetadataContent);

            // and now the xml file in the data path of the database
            hsXmlFile = Path.Combine(_fileSystemService.GetDataPath(session.DatabaseName),
                "hot_standby.xml");
            _logger.LogDebug("writing old format autorecovery-xml-file: {xmlfile}",hsXmlFile);
            
            if (_fileSystemService.FileExists(hsXmlFile))
            {
                _fileSystemService.FileDelete(hsXmlFile);
            }

            _fileSystemService.WriteAllBytes(hsXmlFile, xmlMetadataContent);
        }

        // Now the freeze triggers AutoRecovery with the files created above.
        await _inner.HandleAsync(command).ConfigureAwait(false);
    }
}
