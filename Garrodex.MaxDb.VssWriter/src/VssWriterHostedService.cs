/*
 * Ties the VSS writer instance to the host's lifetime: start initializes it for the configured
 * database name and stop unsubscribes it. Both steps run synchronously and ignore the cancellation
 * token.
 */
using System.Threading.Tasks;
using Garrodex.MaxDb.Vss;
using Garrodex.MaxDb.Vss.IPC;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

internal sealed class VssWriterHostedService(IVssWriterInstance vssWriterInstance, WriterInstanceState instanceState)
    : IHostedService
{

    public Task StartAsync(System.Threading.CancellationToken cancellationToken)
    {
        vssWriterInstance.Initialize(instanceState.DatabaseName);
        return Task.CompletedTask;
    }

    public Task StopAsync(System.Threading.CancellationToken cancellationToken)
    {
        vssWriterInstance.Unsubscribe();
        return Task.CompletedTask;
    }
}
