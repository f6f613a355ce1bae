/*
 * Runs a background loop that calls EnsureCleanupEvents every ten minutes until it is stopped,
 * logging each exception so that one failure doesn't end the loop. StartAsync launches the loop
 * and returns at once; StopAsync cancels the shared token source and then waits.
 */
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Garrodex.MaxDb.Dbm;
using Garrodex.MaxDb.Vss;
using Garrodex.MaxDb.Vss.IPC;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

internal sealed partial class WriterMonitorService(
    WriterInstanceState instanceState,
    IWriterSettingsReader settingsReader,
    IFileSystemService fileSystemService,
    LoggedComponent _clientCallbackProxy,
    ILogger<WriterMonitorService> logger)
    : IHostedService, IDisposable
{
    private readonly CancellationTokenSource _cts = new();
    private Task? _monitorTask;
    private readonly Dictionary<int, DateTime> _callbackHandles = new();


    public Task StartAsync(CancellationToken cancellationToken)
    {
        // The host's token only affects whether the task gets scheduled; the loop itself watches
        // _cts, which StopAsync and Dispose cancel.
        _monitorTask = Task.Run(StartMonitorLoopAsync, cancellationToken);
        return Task.CompletedTask;
    }

    public async Task StopAsync(CancellationToken cancellationToken)
    {
        await _cts.CancelAsync();

        if (_monitorTask != null)
        {
            // Wait for task to exit or cancellation timeout
           await Task.WhenAny(_monitorTask, Task.Delay(Timeout.Infinite, cancellationToken));
        }
    }

    private async Task StartMonitorLoopAsync()
    {
        while (!_cts.IsCancellationRequested)
        {
            try
            {
                EnsureCleanupEvents();
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error ensuring cleanup events.");
            }

            // Cancelling _cts interrupts this delay with a TaskCanceledException, which ends the
            // loop and leaves _monitorTask cancelled; WhenAny in StopAsync does not rethrow it.
            await Task.Delay(TimeSpan.FromMinutes(10), _cts.Token);
        }
    }

    public void Dispose()
    {
        _cts.Cancel();
        _cts.Dispose();
    }



}
