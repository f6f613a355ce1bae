/*
 * Implements the admin-session interface without contacting any database. SendCommandAsync matches
 * the command text exactly and returns canned response strings, some built from fixed local paths.
 * Open, close and cancel complete at once, and connection checks always report connected. Two
 * commands only wait before returning an empty string.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Garrodex.MaxDb.Dbm;
using Garrodex.MaxDb.Dbm.Sessions;

/// <summary>
/// Minimal no-op database session used when the VssWriter checks backup-mode.
/// </summary>
public sealed class DbAdminSession : IDbAdminSession, System.IDisposable, System.IAsyncDisposable
{
    public void Dispose() { }
    public ValueTask DisposeAsync() => ValueTask.CompletedTask;

    /// <inheritdoc />
    public Task<string> SendCommandAsync(string command) => SendCommandAsync(command, System.Threading.CancellationToken.None);

    /// <inheritdoc />
    public async Task<string> SendCommandAsync(string command, CancellationToken cancellationToken)
    {
        // Any command not matched below, including variants in casing or spacing, yields this
        // empty string.
        var value = string.Empty;

        // The path uses the Windows extended-length prefix, and FullName keeps it, so the
        // option-file path returned below carries the prefix too.
        var commonFiles = new DirectoryInfo(@"\\?\C:\ProgramData\sdb\programs\config\commonFiles");
        var optionFile = Path.Combine(commonFiles.FullName, "* OPTION.strings");
            
        var xuserFile = new FileInfo(@"C:\programdata\sdb\programs\common\XUSER_dbo.up");

        switch (command)
        {
            case "dblocation -table -all":
                value = "RespHandleOption ok";
                break;
            case "show parameter":
                value = "Parameter(0) VSS_MODE = VSS_COMMAND_NONE ok\r\nVSS_MODE ok";
                break;
            case "show optionfiles":
                value = "OptionFile..... ok\r\n" + optionFile + "\r\n";
                break;
            case "xinfo -d":
                value = "OK\r\nXuserFile *nosuffix* ok\r\n" + xuserFile.FullName;
                break;
            case "xinfo":
                // The delays honour the token, so cancellation surfaces as a TaskCanceledException
                // rather than as an empty result.
                await Task.Delay(1000, cancellationToken);
                break;
            case "hsscheck":
                await Task.Delay(5000, cancellationToken);
                break;
        }

        return await Task.FromResult(value);
    }

    public Task CloseAsync() => CloseAsync(System.Threading.CancellationToken.None);
    public Task CloseAsync(System.Threading.CancellationToken cancellationToken) => Task.CompletedTask;
    public Task CancelAsync() => CancelAsync(System.Threading.CancellationToken.None);
    public Task CancelAsync(System.Threading.CancellationToken cancellationToken) => Task.CompletedTask;
    public Task<bool> IsConnectedAsync() => Task.FromResult(true);
    public Task<bool> IsConnectedAsync(System.Threading.CancellationToken cancellationToken) => Task.FromResult(true);
    public Task OpenAsync() => OpenAsync(System.Threading.CancellationToken.None);
    public Task OpenAsync(System.Threading.CancellationToken cancellationToken) => Task.CompletedTask;
    /// <summary>
    /// Reading Client always throws, so callers cannot reach an underlying client through this
    /// session.
    /// </summary>
    public IDbAdminClient Client => throw new System.NotSupportedException();
}
