/*
 * Keeps an in-memory list of databases, taken first from LoadCacheAsync and otherwise from a
 * db_enum command sent over a root admin connection. GetDatabaseList returns the held list once it
 * is set; on a miss it runs the query on a thread-pool task, stores the result and passes it to
 * RefreshCache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Garrodex.MaxDb.Dbm;
using Garrodex.MaxDb.Vss;

internal sealed partial class DatabaseCache : CacheStorage
{
    private IFileSystemService fileSystemService;
    private IDbAdminClientFactory adminClientFactory;
    private List<Database>? cachedDatabases;
    private readonly SemaphoreSlim refreshLock;

    public DatabaseCache(IFileSystemService fileSystemService, IDbAdminClientFactory adminClientFactory)
    {
        this.fileSystemService = fileSystemService;
        this.adminClientFactory = adminClientFactory;

        refreshLock = new SemaphoreSlim(1, 1);
    }

    private sealed record DatabaseSnapshot(DateTimeOffset LastUpdate, List<Database> Databases);

    /// <inheritdoc />
    public async ValueTask<IEnumerable<Database>> GetDatabaseList()
    {
        var alreadyLoaded = false;
        if (cachedDatabases == null)
        {
            // LoadCacheAsync may return null, in which case the list is fetched from the database
            // manager below.
            cachedDatabases = await LoadCacheAsync();
            if (cachedDatabases != null)
                alreadyLoaded = true;
        }

        if (cachedDatabases != null)
            return cachedDatabases;

        IEnumerable<Database> databases = await RefreshDatabases();
        cachedDatabases = new List<Database>(databases);
        if (!alreadyLoaded)
            RefreshCache(cachedDatabases);

        return cachedDatabases;
    }

    /// <summary>
    /// Task.Run moves the connection and parsing off the caller's context.
    /// </summary>
    private async ValueTask<IEnumerable<Database>> RefreshDatabases() => await Task.Run(GetDatabases);

    /// <summary>
    /// Reads the list of Databases from the database manager
    /// </summary>
    /// <returns>A list of the Databases</returns>
    private async Task<IEnumerable<Database>> GetDatabases()
    {
        var databases = new List<Database>();
        // await using disposes the connection asynchronously once parsing ends, including when an
        // exception is thrown.
        await using IDbAdminClient adminClient =
            await adminClientFactory.CreateRootConnectionAsync(default);
        // Read database names
        string responseDatabases = await adminClient.SendCommandAsync("db_enum");

        // Extract db names from response
        IEnumerable<string[]> split = responseDatabases
            .Split('\n') // Split by lines
            .Select(x => x.Split('\t')) // Split lines tabulators
            .Where(x => x.Length > 1); // If we have more than one field

        // A line "A\tB\tC" becomes Database("A", "B"); extra fields are ignored, and lines without
        // a tab, such as a trailing empty line, are skipped.
        databases.AddRange(from splits in split select new Database(splits[0], splits[1]));

        // Distinct is deferred and uses Database equality; GetDatabaseList copies the result into
        // a new list.
        return Enumerable.Distinct(databases);
    }
}
