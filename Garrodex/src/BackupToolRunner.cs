using System;
using System.Diagnostics;
using System.Runtime.Versioning;
using System.Text;
using System.Threading.Tasks;
using Garrodex.MaxDb.Vss;

/// <summary>
/// Process handling is only declared for Windows, where the snapshot helper runs.
/// </summary>
[SupportedOSPlatform("Windows")]
internal sealed class BackupToolRunner : IStateStore
{
    private readonly IFileSystemService _fileSystemService;

    public BackupToolRunner(IFileSystemService fileSystemService)
    {
        _fileSystemService = fileSystemService;
    }

    public async ValueTask RunToolAsync(string argument)
    {
        await RunProcessAsync("/isvssinstalled", argument);
    }

    public async ValueTask InvokeToolAsync(string argument)
    {
        await RunProcessAsync("/regconf", argument);
    }

    private async ValueTask RunProcessAsync(string commandName, string commandArgument)
    {
        // A double quote in the argument would break out of the quoting built below, so it is
        // rejected before any process starts.
        if (commandArgument.Contains('"')) throw new ArgumentException("Invalid arguments", nameof(commandArgument));
        var info = new ProcessStartInfo("vssclient.exe")
        {
            CreateNoWindow = true,
            UseShellExecute = false,
            RedirectStandardOutput = true,
            WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
        };
        // Any other command name leaves Arguments empty and runs the helper with no arguments.
        switch (commandName)
        {
            case "/isvssinstalled":
                info.Arguments = "/I" + commandArgument;
                break;
            case "/regconf":
            {
                var builder = new StringBuilder();
                var path = _fileSystemService.GetApplicationPath(default(WelviFenApp));
                builder.Append($"/K \"\"{commandArgument}");
                builder.Append($" \"\"{commandArgument}\"\"");
                builder.Append($" || (echo: && echo binary not found: {path}{commandArgument}\" && pause)\"");
                builder.Append(" & exit");
                info.Arguments = builder.ToString();
                break;
            }
        }

        using var process = Process.Start(info) ?? throw new Exception("Process start failed");

        // Output is read while the process runs, because a full output pipe would block the child
        // and the exit wait would never end.
        var readOutput = process.StandardOutput.ReadToEndAsync();
        await process.WaitForExitAsync();
        var output = await readOutput;

        // Any nonzero exit code fails with the helper's standard output as the message; standard
        // error is not captured here.
        if (process.ExitCode != 0)
            throw new Exception("VSS error: " + output);

        switch (commandName)
        {
            // Registration runs a second helper call with the quoted argument, only after the
            // first call exits with code zero.
            case "/regconf":
                await RunProcessAsync(commandArgument);
                break;
        }
    }

    private static async ValueTask RunProcessAsync(string argument)
    {
        var info = new ProcessStartInfo("vssclient.exe")
        {
            Arguments = "\"" + argument + "\"",
            CreateNoWindow = true,
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
        };

        using var process = Process.Start(info) ?? throw new Exception("Process start failed");

        var readOutput = process.StandardOutput.ReadToEndAsync();
        // Both streams are drained at the same time so neither pipe can fill and stall the child.
        var readError = process.StandardError.ReadToEndAsync();
        await process.WaitForExitAsync();
        var output = await readOutput;
        var error = await readError;

        if (process.ExitCode != 0)
            throw new Exception("Command failed: " + output + " " + error);
    }

    public static async ValueTask WaitMutexAsyncOrTimeoutException(string mutexName, Func<ValueTask> action)
    {
        // The Global prefix names the lock across all sessions on the machine; a false result
        // means the wait timed out.
        if (!await InterprocessCommunication.MutexSynchronizeAsync($"Global\\{mutexName}", action))
            throw new TimeoutException("Timeout");
    }
}
