/*
 * Answers the writer identify request by declaring in the command's metadata a database component
 * with its two history files, and a file group for an external backup medium. Any history file,
 * medium directory or medium file that is absent is created first. Each declared path is then
 * resolved to its full form and converted to a short path. All work is synchronous.
 */
using System.IO;
using System.Threading.Tasks;
using Garrodex.MaxDb.Vss;
using Garrodex.Vss;
using IOFile = System.IO.File;

internal sealed class IdentifyCommandHandler : IAsyncCommandHandler<IdentifyCommand>
{
   

    public IdentifyCommandHandler(
        IAsyncCommandHandler<IdentifyCommand> inner)
    {
    }

    public ValueTask HandleAsync(IdentifyCommand command)
    {

#pragma warning disable vssprovider1

        command.Metadata.AddComponent(VssComponentType.Database,
            null,
            DbConfigKey.DatabaseName,
            WelviFenTextKeys.ComponentLog,
            captionLocalizable: true);

        // Restore uses the replace-if-possible method, with the writer involved on every restore
        // and no reboot flag.
        command.Metadata.SetRestoreMethod(VssRestoreMethod.RestoreIfCanReplace, null, VssWriterRestore.Always, false);

        // Missing history files are created empty, and Dispose closes the new handle at once so no
        // stream stays open.
        if (!IOFile.Exists(DbConfigKey.LogBackupHistoryPath))
            IOFile.Create(DbConfigKey.LogBackupHistoryPath).Dispose();

        if (!IOFile.Exists(WelviFenTextKeys.BackupHistoryPath))
            IOFile.Create(WelviFenTextKeys.BackupHistoryPath).Dispose();

        // The full path is converted in place to its short form and parsed again, so DirectoryName
        // and Name below give the short parts; the same steps repeat for the second history file
        // and the medium directory.
        var fileInfo = new FileInfo(DbConfigKey.LogBackupHistoryPath);
        var longFileName = fileInfo.FullName;

        PathUtilities.ConvertToShortPath(ref longFileName, null);

        fileInfo = new FileInfo(longFileName);

        // The log backup history file is declared as a database file and the backup history file
        // as a log file, both under the database name and required for backup and snapshot.
        command.Metadata.AddDatabaseFiles(
            null,
            DbConfigKey.DatabaseName,
            fileInfo.DirectoryName,
            fileInfo.Name,
            VssFileSpecificationBackupType.AllBackupRequired | VssFileSpecificationBackupType.AllSnapshotRequired);

        fileInfo = new FileInfo(WelviFenTextKeys.BackupHistoryPath);
        longFileName = fileInfo.FullName;

        PathUtilities.ConvertToShortPath(ref longFileName, null);

        fileInfo = new FileInfo(longFileName);

        command.Metadata.AddDatabaseLogFiles(
            null,
            DbConfigKey.DatabaseName,
            fileInfo.DirectoryName,
            fileInfo.Name,
            VssFileSpecificationBackupType.AllBackupRequired | VssFileSpecificationBackupType.AllSnapshotRequired);

        // The medium directory is created before its path is resolved and converted below.
        if (!Directory.Exists(WelviFenTextKeys.BackupMediumPath))
            Directory.CreateDirectory(WelviFenTextKeys.BackupMediumPath);


        if (!IOFile.Exists(WelviFenTextKeys.ComponentMedium))
            IOFile.Create(WelviFenTextKeys.ComponentMedium).Dispose();

        if (!IOFile.Exists(WelviFenTextKeys.ExternalBackupMedium))
            IOFile.Create(WelviFenTextKeys.ExternalBackupMedium).Dispose();

        var directoryInfo = new DirectoryInfo(WelviFenTextKeys.BackupMediumPath);
        longFileName = directoryInfo.FullName;
        
        PathUtilities.ConvertToShortPath(ref longFileName, null);

        directoryInfo = new DirectoryInfo(longFileName);

        command.Metadata.AddComponent(VssComponentType.FileGroup,
            WelviFenTextKeys.ExternalBackupMedium,
            WelviFenTextKeys.ExternalMediumCaption,
            WelviFenTextKeys.ComponentMedium,
            captionLocalizable: true);

        // The short directory is passed both as the source path and as the alternate location,
        // with the text-key file spec and recursion off.
        command.Metadata.AddFilesToFileGroup(WelviFenTextKeys.ExternalBackupMedium,
            WelviFenTextKeys.ExternalMediumCaption,
            directoryInfo.FullName,
            WelviFenTextKeys.BackupMediumFileSpec,
            false,
            directoryInfo.FullName
            ,VssFileSpecificationBackupType.AllBackupRequired);
#pragma warning restore vssprovider1

        return ValueTask.CompletedTask;
    }
}
