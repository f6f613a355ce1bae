#define TRACE
#nullable enable
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Spectre.Console.Cli;

internal interface ICommandExecutor<in T0> where T0 : CommandSettings2
{
    /// <summary>
    /// Executes the command.
    /// </summary>
    /// <param name="context">The command context.</param>
    /// <param name="settings">The settings.</param>
    /// <param name="cancellationToken">A cancellation token that can be used by the command.</param>
    /// <returns>An integer representing the exit code of the command.</returns>
    ValueTask<int> ExecuteAsync(CommandContext context,
        T0 settings,
        CancellationToken cancellationToken);
}

internal interface IFlushable
{
    void Refresh();
}

internal interface ICacheState
{
    bool HasExpired();

    object Snapshot();

    void Reset();
}

internal sealed partial class DatabaseCache : CacheStorage
{
    /// <summary>
    /// Retrieves the list of databases via the dbwebgui independent data file (if the data is fresh enough).
    /// </summary>
    /// <returns>A list of databases or null otherwise.</returns>
    private async Task<List<DatabaseInfo>?> GetIndependentDataDatabases()
    {
        // Takes the same refreshLock as the writer, so a read and a write of dbwebgui.json do not
        // overlap.
        if (!await refreshLock.WaitAsync(TimeSpan.FromHours(1)))
        {
            return null;
        }
        try
        {
            string path = Path.Combine(fileSystemService.GetIndependentDataPath(), "dbwebgui.json");
            if (!fileSystemService.FileExists(path))
            {
                return null;
            }
            try
            {
                DatabaseSnapshot? snapshot = JsonSerializer.Deserialize<DatabaseSnapshot>(await fileSystemService.ReadTextAsync(path));
                // A snapshot older than ten minutes counts as missing. For example, a LastUpdate
                // of 12:00 read at 12:11 returns null. A file holding the JSON literal null also
                // deserializes to null and returns null.
                if (snapshot == null || snapshot.LastUpdate < DateTimeOffset.UtcNow.AddMinutes(-10.0))
                {
                    return null;
                }
                return snapshot.Databases;
            }
            catch (Exception ex)
            {
                // Read and parse errors are only traced, so the caller gets null and can fall back
                // to a fresh lookup.
                Trace.WriteLine($"Failed to read independent data file: {ex}");
            }
            return null;
        }
        finally
        {
            refreshLock.Release();
        }
    }

    /// <summary>
    /// Writes the list of databases to the independent data file.
    /// </summary>
    /// <param name="databases">The list of dtasases.</param>
    /// <returns>A task.</returns>
    private async Task WriteIndependentDataDatabases(List<DatabaseInfo>? databases)
    {
        // A null list leaves any existing file untouched rather than overwriting it.
        if (databases == null)
        {
            return;
        }
        try
        {
            if (!await refreshLock.WaitAsync(TimeSpan.FromMinutes(1)))
            {
                throw new TimeoutException("the independent data file stayed locked");
            }
            try
            {
                // The stamp is taken at write time, so the ten-minute age in
                // GetIndependentDataDatabases runs from this write.
                string json = JsonSerializer.Serialize(new DatabaseSnapshot(DateTimeOffset.UtcNow, databases));
                string path = Path.Combine(fileSystemService.GetIndependentDataPath(), "dbwebgui.json");
                try
                {
                    fileSystemService.WriteText(path, json);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"Failed to write independent data file: {ex}");
                }
            }
            finally
            {
                refreshLock.Release();
            }
        }
        catch (Exception ex2)
        {
            // This catch covers serialization and the lock wait. File write errors are caught
            // separately inside.
            Trace.WriteLine($"Failed to serialize independent data file: {ex2}");
        }
    }

    /// <summary>
    /// Updates this independent data file.
    /// </summary>
    /// <returns>A task.</returns>
    private async Task UpdateIndependentDataDatabases()
    {
        try
        {
            // If the fetch throws, the failure is traced and the file keeps its previous contents.
            IEnumerable<DatabaseInfo> databases = await FetchDatabasesAsync();
            await WriteIndependentDataDatabases(databases.ToList());
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"Failed to update independent data: {ex}");
        }
    }
}
