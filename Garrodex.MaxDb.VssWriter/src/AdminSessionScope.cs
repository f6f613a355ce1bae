/*
 * Wraps a database admin session used around a backup. OpenConnectionAsync opens one long-lived
 * session and stores it in a field. DisposeSessionAsync, ShutdownAsync, RunCommandAsync and
 * RunFormattedCommandAsync each send a final command on that session and then dispose and clear
 * it. PrepareBackup, ValidateResponseAsync and IsConnectedAsync instead open short-lived sessions
 * from the provider and leave the stored one alone. State checks work by matching text in the
 * admin_state reply. The stored-session methods throw InvalidSessionStateException if no session
 * is open or it has disconnected.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Garrodex.MaxDb.Dbm.Exceptions;
using Garrodex.MaxDb.Dbm.Sessions;

internal sealed partial class AdminSessionScope(IAdminSessionProvider dbmAdminSessionProvider, string dbName) : IAsyncDisposable
{
    /// <summary>
    /// Blank or whitespace names are rejected at construction because the name is spliced into
    /// command text.
    /// </summary>
    private readonly string _dbName = !string.IsNullOrWhiteSpace(dbName) ? dbName : throw new ArgumentException("Required value is " + nameof(dbName) + ", but was '" + dbName + "'.", nameof(dbName));
    private readonly IAdminSessionProvider _dbmAdminSessionProvider = dbmAdminSessionProvider ?? throw new ArgumentNullException(nameof(dbmAdminSessionProvider));
    /// <summary>
    /// Null means no stored connection is open; only OpenConnectionAsync assigns a live session.
    /// </summary>
    private IDbAdminSession? session;

    public async ValueTask DisposeSessionAsync()
    {
        if(session is null)
        {
            throw new InvalidSessionStateException("Session is not available");
        }

        // Going through GetSessionAsync makes a disconnected session throw before backup_end is
        // sent; if the send throws, the field stays set and is not disposed here.
        await (await GetSessionAsync().ConfigureAwait(false)).SendCommandAsync("backup_end").ConfigureAwait(false);
        await session.DisposeAsync().ConfigureAwait(false);
        session = null;
    }

    public async ValueTask<IDbAdminSession> GetSessionAsync()
    {
        if (session is null)
        {
            throw new InvalidSessionStateException("Session is not available");
        }

        // Liveness is checked on every call, so callers never receive a dropped connection.
        var result = await session.IsConnectedAsync().ConfigureAwait(false);
        if (!result)
        {
            throw new InvalidSessionStateException("Session is not connected");
        }

        return session;
    }

    public async ValueTask ShutdownAsync()
    {
        try
        {
            try
            {
                await (await GetSessionAsync().ConfigureAwait(false)).SendCommandAsync(StringTable.qn(-855012098) + _dbName + StringTable.qn(-855012124)).ConfigureAwait(false);
            }
            catch (DbmException ex)
            {
                // Only a DbmException with this one ErrorId is tolerated; any other error is
                // rethrown. The finally still disposes and clears the session in every case,
                // including when GetSessionAsync throws.
                if (ex.ErrorId != StringTable.qn(-855012138))
                    throw;
            }
        }
        finally
        {
            if (session is not null)
                await session.DisposeAsync().ConfigureAwait(false);
            session = null;
        }
    }

    public async ValueTask PrepareBackup()
    {
        // Each phase opens its own session and disposes it at the end of the block; db_offline is
        // sent only when the admin_state reply lacks "FAILED".
        await using (var session = await GetDbAdminSessionAsync().ConfigureAwait(false))
        {
            var isRunning = await session.SendCommandAsync("admin_state").ConfigureAwait(false);
            if(!isRunning.Contains("FAILED"))
                await session.SendCommandAsync("db_offline").ConfigureAwait(false);
        }

        await PendingAsync().ConfigureAwait(false);

        await using (var session = await GetDbAdminSessionAsync().ConfigureAwait(false))
        {
            await session.SendCommandAsync(StringTable.qn(-855012423)).ConfigureAwait(false);
            await session.SendCommandAsync(StringTable.qn(-855011876) + _dbName + StringTable.qn(-855011902)).ConfigureAwait(false);
        }

        await using (var session = await GetDbAdminSessionAsync().ConfigureAwait(false))
        {
            var state = await session.SendCommandAsync("admin_state").ConfigureAwait(false);
            // After the setup commands, a reply containing "FAILED" aborts the preparation.
            if(state.Contains("FAILED"))
                throw new Exception(StringTable.qn(-855014888));
        }
    }

    public async ValueTask ValidateResponseAsync()
    {
        await using var session = await GetDbAdminSessionAsync().ConfigureAwait(false);
        var state = await session.SendCommandAsync("admin_state").ConfigureAwait(false);
        // Two substrings are removed and newlines trimmed before matching; the reply must contain
        // the expected marker and must not contain "FAILED", or the cleaned text goes into the
        // DatabaseStateException.
        state = state.Replace(StringTable.qn(-855011397), string.Empty).Replace(StringTable.qn(-855011401), string.Empty).Trim('\n');
        if (!state.Contains(StringTable.qn(-855011421)) || state.Contains("FAILED"))
            throw new DatabaseStateException(StringTable.qn(-855011444) + state);
    }

    private async ValueTask<IDbAdminSession> GetDbAdminSessionAsync()
    {
        // Each call returns a new session that the caller owns and must dispose; no cancellation
        // is possible.
        return await _dbmAdminSessionProvider.OpenAdminSessionAsync(CancellationToken.None);
    }

    public async ValueTask DisposeAsync()
    {
        if (session is not null)
        {
            try
            {
                // A failure while sending backup_end is swallowed so that disposal continues.
                await DisposeSessionAsync();
            }
            catch
            {
            }
        }

        // If DisposeSessionAsync threw, the field is still set and is disposed here; after a
        // successful call it is already null.
        if (session is not null)
        {
            await session.DisposeAsync().ConfigureAwait(false);
        }

        session = null;
    }

    public async ValueTask<bool> IsConnectedAsync()
    {
        await using var session = await GetDbAdminSessionAsync().ConfigureAwait(false);
        var state = await session.SendCommandAsync("admin_state").ConfigureAwait(false);
        // Returns true only when the reply contains the marker, read through a fresh session
        // rather than the stored one.
        return state.Contains(StringTable.qn(-855011421));
    }

    public async ValueTask RunCommandAsync(string argument)
    {
        if (session is null)
        {
            throw new InvalidSessionStateException(StringTable.qn(-855012057));
        }

        // The argument is appended unchanged after the database name; if the send throws, the
        // session stays assigned.
        await (await GetSessionAsync().ConfigureAwait(false)).SendCommandAsync(StringTable.qn(-855012098) + _dbName + StringTable.qn(-855011985) + argument).ConfigureAwait(false);
        await session.DisposeAsync().ConfigureAwait(false);
        session = null;
    }

    public async ValueTask RunFormattedCommandAsync(int value)
    {
        var connectedSession = await GetSessionAsync().ConfigureAwait(false);
        // The integer is appended as its decimal text, for example 5 ends the command with "5".
        await connectedSession.SendCommandAsync($"{StringTable.qn(-855012098)}{_dbName}{StringTable.qn(-855012039)}{value}").ConfigureAwait(false);
        if (session is not null)
            await session.DisposeAsync().ConfigureAwait(false);
        session = null;
    }

    public async ValueTask OpenConnectionAsync()
    {
        // Only one stored session may exist; opening again before it is consumed throws.
        if (session is not null)
        {
            throw new InvalidSessionStateException(StringTable.qn(-855011966));
        }

        // The database state is validated and PendingAsync is awaited before the stored session
        // opens; the two setup commands then run on that session, which stays assigned if either
        // one throws.
        await ValidateResponseAsync().ConfigureAwait(false);
        await PendingAsync().ConfigureAwait(false);

        session = await _dbmAdminSessionProvider.OpenAdminSessionAsync(CancellationToken.None).ConfigureAwait(false);
        await session.SendCommandAsync(StringTable.qn(-855012423)).ConfigureAwait(false);
        await session.SendCommandAsync(StringTable.qn(-855013004) + _dbName + StringTable.qn(-855011857)).ConfigureAwait(false);
    }
}
