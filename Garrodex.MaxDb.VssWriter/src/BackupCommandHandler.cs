/*
 * Wraps another session command handler: once the inner handler finishes, it builds a JSON
 * manifest for data volume backups and stores it on the backup session. The manifest combines
 * session settings with two account SIDs, one for a fixed group and one for the database service
 * account found through WMI. A failed SID lookup is logged and leaves that SID empty, and the
 * manifest is still built.
 */
using System.Management;
using System.Runtime.Versioning;
using System.Security.Principal;
using Garrodex.MaxDb.Vss;
using Garrodex.MaxDb.Vss.Session;
using Microsoft.Extensions.Logging;

[SupportedOSPlatform("Windows")]
sealed class BackupCommandHandler<T>
    (ILogger logger, IVssBackupSessionManager backupSessionManager, IAsyncCommandHandler<T> handler)
    : IAsyncCommandHandler<T> where T : SessionCommand
{
    public async ValueTask HandleAsync(T data)
    {
        // The inner handler runs first, so the manifest reflects the session as that handler
        // leaves it.
        await handler.HandleAsync(data).ConfigureAwait(false);
        var session = backupSessionManager.GetRequiredSession(data.SessionId);
        //meta data only required for data volume backup
        if (!session.DataVolumeBackup)
        {
            logger.LogDebug("After backup handler for StartDatabaseBackupCommand: Skip DataVolumeBackup manifest");
            return;
        }
        logger.LogDebug("After backup handler for StartDatabaseBackupCommand: Create DataVolumeBackup manifest");

        // Both SIDs start empty and stay empty whenever their lookup below fails or is skipped.
        var sdbOperatorsSID = string.Empty;
        var serviceAccountSid = string.Empty;
        try
        {
            sdbOperatorsSID = ((SecurityIdentifier)new NTAccount(Constants.SdbUsersGroupName)
                .Translate(typeof(SecurityIdentifier))!).Value;
        }
        catch (Exception e)
        {
            logger.LogDebug(e, "Failed to get SID for " + Constants.SdbUsersGroupName);
        }
            
        //get database service accout and SID
        try
        {
            const string dbServiceWmiQuery = "Select * from win32_service where description like '% the MaxDB DBMSRV ";
            string? serviceAccount = null;

            // Backslashes and single quotes are escaped for the WQL string literal, so a name like
            // a'b becomes a\'b inside the LIKE pattern.
            var databaseName = session.DatabaseName?.Replace("\\", "\\\\").Replace("'", "\\'");
                 
            using var dbServiceWmiManagementObjectSearcher = new ManagementObjectSearcher(
                new SelectQuery(dbServiceWmiQuery  + $"{databaseName}%'"));
            // If several services match, the loop keeps the StartName of the last one returned.
            foreach(var queryObj in dbServiceWmiManagementObjectSearcher.Get())
            {
                serviceAccount = queryObj["StartName"] as string;
            }

            if (serviceAccount == null)
            {
                // This exception is only meant to reach the catch below, which logs it; the
                // manifest is then built without a service SID.
                throw new Exception("No registered MaxDB database service found for database "+
                          session.DatabaseName);
            }
                 
            logger.LogDebug("MaxDB DB service uses service account {ServiceAccount}",   serviceAccount);
                 
            // A service running as the account in Constants.LocalSystemMaxDbServiceAccountName
            // gets no SID, so ServiceAccountSid stays empty.
            if (serviceAccount != Constants.LocalSystemMaxDbServiceAccountName)
            {
                serviceAccountSid = ((SecurityIdentifier)new NTAccount(serviceAccount)
                    .Translate(typeof(SecurityIdentifier))!).Value;
            }
                
        }
        catch (Exception e)
        {
            logger.LogDebug(e, "Failed to get database service SID. ");
        }

        // A null DataVolumes list becomes an empty array, so Volumes is never null in the
        // manifest.
        var manifest = new DataVolumesBackupMetaData
        {
            DatabaseName = session.DatabaseName,
            Options =
            {
                SnapshotBackup = session.SnapshotBackup,
                MediaName = session.BackupMedia
            },
            Volumes = session.DataVolumes?.ToArray() ?? [],
            SdbOperatorsSid = sdbOperatorsSID,
            ServiceAccountSid = serviceAccountSid
        };

        session.DataVolumesMetadata = manifest.ToJson();

        logger.LogDebug("Backup WriterMetaData: {DataVolumesMetadata}", session.DataVolumesMetadata);
    }
}
