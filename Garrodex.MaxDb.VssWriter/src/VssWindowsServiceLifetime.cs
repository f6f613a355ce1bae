/*
 * Extends the Windows service lifetime so that a custom service control command with code 128
 * calls HandlePrepareFreeze. The constructor passes the host dependencies to the base lifetime and
 * stores the writer state, writer instance, file-system service and logger factory.
 */
using Garrodex.MaxDb.Vss;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Hosting.WindowsServices;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

/// <summary>
/// Windows-service lifetime that handles the prepare-freeze custom command.
/// </summary>
[System.Runtime.Versioning.SupportedOSPlatform("windows")]
internal sealed partial class VssWindowsServiceLifetime : WindowsServiceLifetime
{
    private readonly WriterInstanceState _state;
    private readonly IVssWriterInstance _instance;
    private readonly IFileSystemService _fileSystemService;
    private readonly ILoggerFactory _loggerFactory;

    public VssWindowsServiceLifetime(
        WriterInstanceState state,
        Microsoft.Extensions.Hosting.IHostEnvironment environment,
        IHostApplicationLifetime applicationLifetime,
        ILoggerFactory loggerFactory,
        IVssWriterInstance instance,
        IFileSystemService fileSystemService,
        IOptions<HostOptions> hostOptions)
        : base(environment, applicationLifetime, loggerFactory, hostOptions)
    {
        _state = state;
        _instance = instance;
        _fileSystemService = fileSystemService;
        _loggerFactory = loggerFactory;
    }

    protected override void OnCustomCommand(int dwControlParam)
    {
        // Windows reserves custom control codes 128 to 255 for services, so 128 is the first
        // user-defined code; every other code is ignored here.
        if (dwControlParam == 128) 
            HandlePrepareFreeze();
    }
}
