/*
 * Logs the product version once when the host starts, together with a dictionary of
 * operating-system and machine facts. Nothing happens on stop.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Garrodex.MaxDb.Vss.OSVersion;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

/// <summary>
/// Hosted service that logs environment info on startup.
/// </summary>
[System.Runtime.Versioning.SupportedOSPlatform("windows")]
internal sealed class SystemInfoHostedService : IHostedService
{
    private readonly ILogger _logger;

    public SystemInfoHostedService(ILogger logger)
    {
        _logger = logger;
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        var infos = new System.Collections.Generic.Dictionary<string, object>();

        var os = Garrodex.MaxDb.Vss.OSVersion.OSVersion.GetOperatingSystem();
        infos.Add("OS", os);
        infos.Add("Version", Garrodex.MaxDb.Vss.OSVersion.OSVersion.GetOSVersion().Version);
        infos.Add("IsServer", Garrodex.MaxDb.Vss.OSVersion.OSVersion.IsServer);

        // The virtual-machine entry is added only when one is detected, so the logged dictionary
        // may lack this key.
        if (Garrodex.MaxDb.Vss.OSVersion.OSVersion.IsVirtualMachine)
        {
            infos.Add("VirtualMachine", Garrodex.MaxDb.Vss.OSVersion.OSVersion.VirtualMachineType);
        }

        infos.Add("MachineName", System.Environment.MachineName);
        infos.Add("UserName", System.Environment.UserName);

        // Reads the file version resource of the assembly containing this type; the @ in the next
        // template asks structured loggers to destructure the dictionary rather than call
        // ToString.
        var versionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(GetType().Assembly.Location);
        _logger.LogInformation("This is {version}", versionInfo.ProductVersion);
        _logger.LogInformation("Environment: {@infos}", infos);

        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken) =>
        Task.CompletedTask;
}
