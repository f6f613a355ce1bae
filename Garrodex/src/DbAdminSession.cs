/*
 * Wraps one admin client made by the injected factory and turns each operation into a text command
 * sent through that client. InitializeAsync must run first. Every other operation throws
 * InvalidOperationException while no client exists: before initialization, after a failed connect
 * and after DisposeAsync. SecureString values are read through unmanaged buffers that are zeroed
 * and freed in finally blocks.
 */
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using Garrodex.MaxDb.Dbm;

internal sealed class DbAdminSession : IDbConnectionService
{
    private IDbAdminClientFactory _clientFactory;
    /// <summary>
    /// Null until InitializeAsync succeeds and again after DisposeAsync; each command method checks
    /// it first.
    /// </summary>
    private IDbAdminClient? _client;

    public DbAdminSession(IDbAdminClientFactory clientFactory)
    {
        _clientFactory = clientFactory;
    }

    public async ValueTask InitializeAsync(
        string serverName,
        string userName,
        SecureString password,
        CancellationToken cancellationToken)
    {
        // Re-initializing disposes the previous client first, so calling this twice leaves only
        // one connection open; if the new connection fails, no client is left.
        if (_client != null)
        {
            await _client.DisposeAsync();
            _client = null;
        }

        _client = await _clientFactory.CreateConnectionAsync(serverName, userName, password, cancellationToken);
    }

    public async ValueTask CheckVersionAsync(CancellationToken cancellationToken)
    {
        if (_client == null)
            throw new InvalidOperationException(LookupStrings.jl(-574870668));

        // The reply must parse as a version, or Version.Parse throws. A reply of 7.7.9 is
        // rejected, while 7.8 and 7.8.0 both pass, because the missing build part of 7.8 compares
        // lower than 0.
        var version = Version.Parse(
            await _client.SendCommandAsync(LookupStrings.jl(-574870760), cancellationToken).ConfigureAwait(false));

        if (version < new Version(7, 8))
            throw new InvalidOperationException(
                $"{LookupStrings.jl(-574870730)}{version}{LookupStrings.jl(-574870738)}");
    }

    public async ValueTask SendOptionsCommandAsync(
        string serverName,
        SecureString? password,
        IEnumerable<string>? options,
        CancellationToken cancellationToken)
    {
        if (_client == null)
            throw new InvalidOperationException(LookupStrings.jl(-574870668));

        var builder = new StringBuilder();
        builder.Append($"{LookupStrings.jl(-574870345)}{serverName}");

        if (password != null)
            builder.Append(LookupStrings.jl(-574870361));

        if (options != null)
        {
            // Materialized once so the options are enumerated a single time and can be indexed. An
            // empty sequence appends nothing, not even the leading separator. With options a and
            // b, the tail becomes the separator text followed by +a,+b.
            var items = options as string[] ?? options.ToArray();
            for (var i = 0; i < items.Length; i++)
            {
                if (i == 0)
                    builder.Append(LookupStrings.jl(-574870436));
                else
                    builder.Append(',');

                builder.Append('+');
                builder.Append(items[i]);
            }
        }

        if (password != null)
        {
            var passwordPtr = IntPtr.Zero;
            try
            {
                passwordPtr = Marshal.SecureStringToGlobalAllocUnicode(password);
                // Every occurrence of the lookup fragment is replaced by the plain password, and a
                // null conversion result throws. Either way the finally zeroes and frees the
                // unmanaged buffer, which happens before the command is sent.
                builder.Replace(
                    LookupStrings.jl(-574870415),
                    Marshal.PtrToStringUni(passwordPtr) ?? throw new InvalidOperationException());
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(passwordPtr);
            }
        }

        await _client.SendCommandAsync(builder.ToString(), cancellationToken).ConfigureAwait(false);
    }

    public async ValueTask SendRawCommandAsync(string objectName, CancellationToken cancellationToken)
    {
        if (_client == null)
            throw new InvalidOperationException(LookupStrings.jl(-574870668));

        // The object name is appended directly to the lookup prefix, and the reply is discarded.
        await _client.SendCommandAsync(LookupStrings.jl(-574870400) + objectName, cancellationToken)
            .ConfigureAwait(false);
    }

    public async ValueTask<IEnumerable<string>> ReadLinesAsync(string objectName, CancellationToken cancellationToken)
    {
        if (_client == null)
            throw new InvalidOperationException(LookupStrings.jl(-574870668));

        var response = await _client.SendCommandAsync(
                string.Concat(LookupStrings.jl(-574870278), objectName, LookupStrings.jl(-574870292)),
                cancellationToken)
            .ConfigureAwait(false);

        // Splitting on newline alone leaves carriage returns, which Trim removes, and blank lines
        // are dropped. For example, lines 'a\r', '' and ' b ' yield a and b. The query is deferred
        // but runs over the stored reply, so enumerating it again sends nothing.
        return response.Split('\n')
            .Where(line => !string.IsNullOrEmpty(line))
            .Select(line => line.Trim())
            .Where(line => !string.IsNullOrWhiteSpace(line));
    }

    public async ValueTask SendSecretCommandAsync(
        SecureString secret,
        string name,
        CancellationToken cancellationToken)
    {
        if (_client == null)
            throw new InvalidOperationException(LookupStrings.jl(-574870668));

        var secretPtr = IntPtr.Zero;
        try
        {
            secretPtr = Marshal.SecureStringToGlobalAllocUnicode(secret);
            // The plain secret follows the name between two lookup fragments. The unmanaged buffer
            // stays allocated until the send completes and is then zeroed in finally.
            await _client.SendCommandAsync(
                    LookupStrings.jl(-574870329) + name + LookupStrings.jl(-574877247) +
                    Marshal.PtrToStringUni(secretPtr),
                    cancellationToken)
                .ConfigureAwait(false);
        }
        finally
        {
            Marshal.ZeroFreeGlobalAllocUnicode(secretPtr);
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Calling this again, or before InitializeAsync, does nothing; afterwards every command
        // method throws until InitializeAsync runs again.
        if (_client != null)
            await _client.DisposeAsync();

        _client = null;
    }
}
