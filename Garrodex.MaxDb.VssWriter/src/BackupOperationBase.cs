/*
 * Brings the database's data volumes and their folder and file permissions in line with what a
 * backup's metadata records, ahead of a restore. Each method first reads the current volume list
 * through PathUtilities.Run on an admin session, then works by volume number. DoesMatch only
 * compares. PrepareDataVolumes sends REMOVE and ADD DATAVOLUME commands to close the gap.
 * PrepareInstanceFolder finds the instance's Windows service and rewrites access rules on every
 * volume path. PrepareDataOnlyRestore, for snapshot backups only, runs an admin-session prepare
 * under a timeout and then sends RECONFIGURE.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Management;
using Garrodex.MaxDb.Dbm.Sessions;
using Garrodex.MaxDb.Vss;
using Garrodex.MaxDb.Vss.Session;
using Garrodex.MaxDb.Vss.Session.Logging;
using Microsoft.Extensions.Logging;

/// <summary>
/// Abstract base for backup and restore operations; the logger and admin session provider passed to
/// the constructor are kept for the life of the instance and used by the methods below.
/// </summary>
abstract class BackupOperationBase
{
    private readonly ILogger _logger;
    private readonly IAdminSessionProvider _adminSessionProvider;
    private readonly IFileSystemService _fileSystemService;

    protected BackupOperationBase(ILogger logger, IAdminSessionProvider adminSessionProvider,
        IFileSystemService fileSystemService)
    {
        _logger = logger;
        _adminSessionProvider = adminSessionProvider;
        _fileSystemService = fileSystemService;
    }

    /// <summary>
    /// Matches current and backup volumes by Number only, so a volume present on both sides keeps
    /// its current path, size and type even if the metadata differs. A null Volumes list counts as
    /// empty, which marks every current volume for removal.
    /// </summary>
    protected async ValueTask PrepareDataVolumes(IDbAdminSession dbAdminSession, string serverName, DataVolumesBackupMetaData metaData)
    {
        var currentVolumes = (await PathUtilities.Run(dbAdminSession, serverName, _logger).ConfigureAwait(false)).ToArray();
        var backupVolumes = metaData.Volumes ?? [];

        // Removal runs only when the database has more volumes than the backup. With current 1,2,3
        // and backup 1,2 it sends REMOVE DATAVOLUME 3. With current 1,2,3 and backup 1,2,4 the
        // counts are equal, so nothing is removed and only volume 4 is added.
        if (currentVolumes.Length > backupVolumes.Length)
        {
            _logger.LogDebug("Database contains {Count} data volumes too much. Removing.", currentVolumes.Length - backupVolumes.Length);

            // The Where query is lazy and is enumerated once by the loop that follows, so each
            // qualifying volume produces exactly one command.
            var newVolumes = currentVolumes.Where(v => backupVolumes.All(b => b.Number != v.Number));

            foreach (var currentVolume in newVolumes)
            {
                _logger.LogDebug("Removing Volume {Number}",currentVolume.Number);

                await dbAdminSession.SendCommandAsync($"REMOVE DATAVOLUME {currentVolume.Number}").ConfigureAwait(false);

            }
        }

        _logger.LogDebug("Adding missing volumes.");
        // Each backup volume whose number the database lacks is sent with its number, path, type
        // and size, in the order stored in the metadata.
        foreach (var volume in backupVolumes.Where(b => currentVolumes.All(v => v.Number != b.Number)))
        {
            _logger.LogDebug("Adding Volume {Number}, Size {Size}, Type {Type}, Path {Path}", volume.Number,
                volume.Size, volume.Type, volume.Path);

            // The path is wrapped in double quotes so a path containing spaces is sent as a single
            // argument. Any command failure propagates to the caller and stops the remaining adds.
            await dbAdminSession.SendCommandAsync($"ADD DATAVOLUME {volume.Number} \"{volume.Path}\" {volume.Type} {volume.Size}").ConfigureAwait(false);

        }
    }

    /// <summary>
    /// Any exception inside the outer try, including a missing service or an unparsable SID, is
    /// caught at the end and recorded as a warning, so the restore continues. Each grant or removal
    /// on each path has its own try, so one failure does not stop the others.
    /// </summary>
    protected async Task PrepareInstanceFolder(ISessionLog log, ILogger logger,  IDbAdminSession dbAdminSession, string serverName, string instanceName, DataVolumesBackupMetaData metaData)
    {

        using var executingOp = log.EnterOperation(logger, "Removing filesystem security attributes.");

        try
        {
            var currentVolumes = (await PathUtilities.Run(dbAdminSession, serverName, logger).ConfigureAwait(false)).ToArray();
            // Backslashes and single quotes are escaped so the name fits inside the quoted WQL
            // string literal. A null instance name becomes an empty string, matches no service,
            // and leads to the not-found exception below.
            var escapedInstanceName = (instanceName ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
            string? servicePath = null;
            string? serviceAccountName = null;
            using (var searcher = new ManagementObjectSearcher(new SelectQuery(
                $"SELECT PathName, StartName FROM Win32_Service WHERE Name = '{escapedInstanceName}'")))
            using (var services = searcher.Get())
            {
                // Service names are unique, so at most one row is expected; if several came back,
                // the last one would win. StartName is the account the service runs as.
                foreach (ManagementObject service in services)
                    using (service)
                    {
                        servicePath = service["PathName"] as string;
                        serviceAccountName = service["StartName"] as string;
                    }
            }

            // This exception is caught by the outer handler, which turns it into a "Skipped"
            // warning; no permissions are changed.
            if (servicePath == null) throw new Exception($"Service Instance {instanceName} not found.");
            // All quotes are stripped, not just the outer pair, so "C:\db\serv.exe" becomes
            // C:\db\serv.exe before the value is logged.
            if (servicePath.StartsWith("\"")) servicePath = servicePath.Replace("\"", string.Empty);

            logger.LogDebug("Service Path: {ServicePath}",servicePath);

            NTAccount? serviceAccount = null;


            // This variable is built from SdbOperatorsSid and is used below for the WriteAccess
            // resolvers that remove Read access. A malformed SID string makes the
            // SecurityIdentifier constructor throw into the outer catch.
            SecurityIdentifier? serviceAccountSID = !string.IsNullOrWhiteSpace(metaData.SdbOperatorsSid)
                    ? new SecurityIdentifier(metaData.SdbOperatorsSid)
                    : null;

            // Built from ServiceAccountSid and used for the ReadAccess resolvers that remove Read
            // access. A blank value leaves it null, and those steps are skipped.
            SecurityIdentifier? sdbOperatorSID = !string.IsNullOrWhiteSpace(metaData.ServiceAccountSid)
                    ? new SecurityIdentifier(metaData.ServiceAccountSid)
                    : null;

            logger.LogDebug("ServiceAccountSID: {SID}", metaData.ServiceAccountSid);
            logger.LogDebug("SdbOperatorSID: {SID}", metaData.SdbOperatorsSid);
            // serviceAccount is assigned only after Translate succeeds. If the account cannot be
            // resolved the exception is only logged, serviceAccount stays null, and every
            // agent-operator grant below is skipped.
            try
            {
                var agentOperator = new NTAccount(@"Agent oper");
                var sid = agentOperator.Translate(typeof(SecurityIdentifier));

                serviceAccount = agentOperator;
                logger.LogDebug(@"test {sid}", sid.Value);
            }
            catch (Exception ex)
            {
                logger.LogDebug(ex, "translate exception");
            }

            // The service's StartName account always gets a resolver. A null StartName makes the
            // NTAccount constructor throw, which ends up in the outer catch.
            var serviceWriteAccess = new AccountSidResolver(new NTAccount(serviceAccountName));
            var sdbOperatorReadAccess = sdbOperatorSID != (SecurityIdentifier?)null ? new AccountSidResolver(sdbOperatorSID) : null;
            var sdbOperatorWriteAccess = serviceAccountSID != (SecurityIdentifier?)null ? new AccountSidResolver(serviceAccountSID) : null;
            var agentOperatorWriteAccess = serviceAccount != (NTAccount?)null ? new AccountSidResolver(serviceAccount) : null;
            // The built-in Administrators SID needs no domain, so null is passed; admins get
            // FullControl on every path before other rules are changed.
            var admins = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
            var adminsAccess = new AccountSidResolver(admins);

            // Each volume path is treated here as a directory and handled recursively. Distinct
            // ensures a path shared by several volumes is processed only once, and blank paths are
            // skipped with a warning.
            foreach (var vol in currentVolumes.Select(v=>v.Path).Distinct())
            {

                if (string.IsNullOrWhiteSpace(vol))
                {
                    executingOp.AddWarning("Empty path detected, skipping.");
                    continue;
                }

                var dirInfo = new DirectoryInfo(vol);

                logger.LogDebug("Processing {DirName}", dirInfo.FullName);

                try
                {
                    // Checking for existing explicit access first makes re-running the method a
                    // no-op for accounts that already hold the right.
                    if(!adminsAccess.HasExplicitAccess(dirInfo, FileSystemRights.FullControl))
                    {
                        adminsAccess.AddRecursively(dirInfo, FileSystemRights.FullControl);
                        executingOp.AddInformation($"Granting Admins FullControl recursively to {vol}...");
                    }
                }
                catch (Exception ex)
                {
                    logger.LogDebug(ex, "Unable to remove Access rights on folder {Path}", vol);
                    executingOp.AddWarning($"Unable to remove Access rights on folder {vol}...");
                }

                try
                {
                    // Removal happens only when the account currently has explicit Read on the
                    // path; without it, nothing is touched and nothing is logged.
                    if (sdbOperatorReadAccess != null &&  sdbOperatorReadAccess.HasExplicitAccess(dirInfo, FileSystemRights.Read))
                    {
                        sdbOperatorReadAccess.RemoveRecursively(dirInfo);
                        executingOp.AddInformation($"Removing Read access for {vol} to src\\sdb...");
                    }
                }
                catch (Exception ex)
                {
                    logger.LogDebug(ex, "Unable to remove Access rights on folder {Path}", vol);
                }

                try
                {
                    // Grants the service's run-as account FullControl recursively unless it
                    // already holds it explicitly.
                    if (!serviceWriteAccess.HasExplicitAccess(dirInfo, FileSystemRights.FullControl))
                    {
                        serviceWriteAccess.AddRecursively(dirInfo, FileSystemRights.FullControl);
                        executingOp.AddInformation($"Granting {vol} FullControl recursively to {serviceAccountName}...");
                    }
                }
                catch (Exception ex)
                {
                    logger.LogDebug(ex, "Unable to remove Access rights on folder {Path} and account {Account}", vol, serviceAccountName);
                    executingOp.AddWarning($"Unable to remove Access rights on folder {vol} and account {serviceAccountName}...");
                }

                try
                {
                    // Same check-then-remove pattern as the earlier Read removal, for the resolver
                    // built from SdbOperatorsSid.
                    if (sdbOperatorWriteAccess != null && sdbOperatorWriteAccess.HasExplicitAccess(dirInfo, FileSystemRights.Read))
                    {
                        sdbOperatorWriteAccess.RemoveRecursively(dirInfo);
                        executingOp.AddInformation($"Removing Read access for {vol} to src\\...");
                    }
                }
                catch (Exception ex)
                {
                    logger.LogDebug(ex, "Unable to remove Access rights on folder {Path}", vol);
                }
                try
                {
                    // Skipped entirely when the fixed account could not be translated earlier.
                    if (agentOperatorWriteAccess != null && !agentOperatorWriteAccess.HasExplicitAccess(dirInfo, FileSystemRights.FullControl))
                    {
                        agentOperatorWriteAccess.AddRecursively(dirInfo, FileSystemRights.FullControl);
                        executingOp.AddInformation($"Granting {vol} FullControl recursively to agent operator...");
                    }
                }
                catch (Exception ex)
                {
                    logger.LogDebug(ex, "Unable to remove Access rights on folder {Path}", vol);
                    executingOp.AddWarning($"Unable to remove Access rights on folder {vol} and agent operator...");
                }


            }

            // Second pass over the same accounts uses file-level resolvers and applies each rule
            // to the volume path itself, without recursion. This loop has no Distinct, but the
            // existing-access checks turn repeated grants into no-ops.
            var serviceFileWriteAccess = new FileAccountSidResolver(new NTAccount(serviceAccountName));
            var sdbOperatorFileReadAccess = sdbOperatorSID != (SecurityIdentifier?)null ? new FileAccountSidResolver(sdbOperatorSID) : null;
            var sdbOperatorFileWriteAccess = serviceAccountSID != (SecurityIdentifier?)null ? new FileAccountSidResolver(serviceAccountSID) : null;
            var agentOperatorFileWriteAccess = serviceAccount != (NTAccount?)null ? new FileAccountSidResolver(serviceAccount) : null;
            var adminsFileAccess = new FileAccountSidResolver(admins);

            foreach (var info in currentVolumes)
            {
                var filePath = info.Path;

                if (string.IsNullOrWhiteSpace(filePath))
                {
                    // The volume number is passed along with the warning, so the skipped entry can
                    // be identified.
                    executingOp.AddWarning($"Empty path detected, skipping.", info.Number);
                    continue;
                }

                var fileInfo = new FileInfo(filePath);

                logger.LogDebug("Processing: {FileName}", fileInfo.FullName);

                try
                {
                    if (!adminsFileAccess.HasExplicitAccess(fileInfo, FileSystemRights.FullControl))
                    {
                        adminsFileAccess.AddExplicitAccess(fileInfo, FileSystemRights.FullControl);
                        executingOp.AddInformation($"Granting Admins FullControl to {filePath}...");
                    }
                }
                catch (Exception ex)
                {
                    logger.LogDebug(ex, "Unable to set access rights on folder {Path}", filePath);
                    executingOp.AddWarning($"Unable to set access rights on folder {filePath}...");
                }

                try
                {
                    // Mirrors the directory pass: explicit Read for this account is removed from
                    // the file only if it is present.
                    if (sdbOperatorFileReadAccess != null && sdbOperatorFileReadAccess.HasExplicitAccess(fileInfo, FileSystemRights.Read))
                    {
                        sdbOperatorFileReadAccess.RemoveExplicitAccess(fileInfo);
                        executingOp.AddInformation($"Removing Read access for {fileInfo} to src\\sdb...");
                    }
                }
                catch (Exception ex)
                {
                    logger.LogDebug(ex, "Unable to remove Access rights on folder {Path}", filePath);
                }

                try
                {
                    if (!serviceFileWriteAccess.HasExplicitAccess(fileInfo, FileSystemRights.FullControl))
                    {
                        serviceFileWriteAccess.AddExplicitAccess(fileInfo, FileSystemRights.FullControl);
                        executingOp.AddInformation($"Granting {filePath} FullControl to {serviceAccountName}...");
                    }
                }
                catch (Exception ex)
                {
                    logger.LogDebug(ex, "Unable to set access rights on folder {Path} and account {Account}", filePath, serviceAccountName);
                    executingOp.AddWarning($"Unable to set access rights on folder {filePath} and account {serviceAccountName}...");
                }
                try
                {
                    if (sdbOperatorFileWriteAccess != null && sdbOperatorFileWriteAccess.HasExplicitAccess(fileInfo, FileSystemRights.Read))
                    {
                        sdbOperatorFileWriteAccess.RemoveExplicitAccess(fileInfo);
                        executingOp.AddInformation($"Removing Read access for {fileInfo} to src\\...");
                    }
                }
                catch (Exception ex)
                {
                    logger.LogDebug(ex, "Unable to remove Access rights on folder {Path}", filePath);
                }
                try
                {
                    if (agentOperatorFileWriteAccess != null && !agentOperatorFileWriteAccess.HasExplicitAccess(fileInfo, FileSystemRights.FullControl))
                    {
                        // Unlike the other steps, the information entry is added before the
                        // change. If AddExplicitAccess throws, the log shows both this entry and
                        // the warning from the catch below.
                        executingOp.AddInformation($"Granting {filePath} FullControl to agent operator...");
                        agentOperatorFileWriteAccess.AddExplicitAccess(fileInfo, FileSystemRights.FullControl);
                    }
                }
                catch (Exception ex)
                {
                    logger.LogDebug(ex, "Unable to set access rights on folder {Path}", filePath);
                    executingOp.AddWarning($"Unable to set access rights on folder {filePath} and agent operator...");
                }

            }
        }
        catch (Exception ex)
        {
            // Catches any failure from the service lookup, SID parsing, or resolver construction
            // and downgrades it to a warning carrying the exception message.
            logger.LogWarning(ex, "Preparing data volumes failed. Will be skipped");
            executingOp.AddWarning("Preparing data volumes. Skipped.", new ErrorResult<string>(ex.Message));
        }
    }


    /// <summary>
    /// For non-snapshot backups it returns immediately and does not send RECONFIGURE. Otherwise it
    /// runs the admin-session prepare, then reconfigures the database through the caller's session.
    /// </summary>
    protected async ValueTask PrepareDataOnlyRestore(IVssRestoreSession session, DataVolumesBackupMetaData metaData,
        IDbAdminSession dbAdminSession)
    {
        var log = session.Log;

        if (!metaData.Options.SnapshotBackup)
        {
            _logger.LogWarning("Skipping prepare for non snapshots backup.");
            return;
        }

        using (var executingOp = log.EnterOperation(_logger, "Checking if data volume configuration matches."))
        {

            // TimeSpan(0,10,0) is ten minutes. The scope opened inside the lambda is disposed
            // asynchronously when the lambda finishes, before RECONFIGURE is sent.
            await ActionWithTimeout.RunAsync(new TimeSpan(0,10,0), "Checking is data volume configuration matches.",
                async () =>
                {
                    await using var adminSession = new AdminSessionScope(_adminSessionProvider, metaData.Options.MediaName);
                    await adminSession.PrepareAsync().ConfigureAwait(false);
                }).ConfigureAwait(false);
        }

        // This runs on the caller's dbAdminSession, not on the scoped session, and only after the
        // check operation's log scope has closed.
        await ReconfigureDatabase(dbAdminSession, log).ConfigureAwait(false);

        log.CurrentOperation.AddInformation("Finished checking if data volume configuration matches.");
        _logger.LogInformation("Finished checking if data volume configuration matches.");

    }

    /// <summary>
    /// Sends RECONFIGURE inside its own logged operation; a failing command propagates before the
    /// success message is logged.
    /// </summary>
    private async ValueTask ReconfigureDatabase(IDbAdminSession dbAdminSession, ISessionLog log)
    {
        using (var executingOp = log.EnterOperation(_logger, "Reconfiguring database."))
        {
            await dbAdminSession.SendCommandAsync(@"RECONFIGURE").ConfigureAwait(false);
        }

        _logger.LogInformation("Database reconfigured.");
    }

    /// <summary>
    /// Returns true only if both lists have the same count and every backup volume has a database
    /// volume with the same Number, Path, Size and Type. Path uses ordinal, case-sensitive string
    /// comparison, so C:\Data and c:\data count as different and the method returns false.
    /// </summary>
    protected async ValueTask<bool> DoesMatch(IDbAdminSession dbAdminSession, string serverName, DataVolumesBackupMetaData metaData)
    {
        var dbVolumes = (await PathUtilities.Run(dbAdminSession, serverName, _logger).ConfigureAwait(false)).ToArray();

        var backupVolumes = metaData.Volumes ?? [];

        // Comparing counts first lets an extra or missing volume return false without a per-volume
        // search; a null metadata list matches only a database with zero volumes.
        if (dbVolumes.Length != backupVolumes.Length)
            return false;

        foreach (var volInfo in backupVolumes)
        {
            var dbVolume = dbVolumes.FirstOrDefault(v => v.Number == volInfo.Number);
            if (dbVolume == null) return false;

            if (dbVolume.Path != volInfo.Path) return false;
            if (dbVolume.Size != volInfo.Size) return false;
            if (dbVolume.Type != volInfo.Type) return false;
        }


        return true;
    }
}
