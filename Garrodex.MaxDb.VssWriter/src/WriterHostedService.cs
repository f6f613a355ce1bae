/*
 * Runs a background loop that waits five minutes, refreshes the database state and checks the
 * license, then sleeps a day and repeats until stop is requested. Stopping cancels a shared token
 * source that ends the delays and current work. License checks are throttled by a timestamp, and
 * failures are logged without ending the loop.
 */
using System;
using Garrodex.MaxDb.Vss;
using Garrodex.MaxDb.Vss.Session;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// This service handles background work for the writer, especially license checks.
/// </summary>
internal sealed partial class WriterHostedService : IHostedService, IDisposable
{

    private WriterInstanceState _state;
    private IWriterSettingsReader _writerSettingsReader;
    private ILicenseService _licenseService;
    private LoggedComponent _loggedComponent;
    private ILogger<WriterHostedService> _logger;
    private readonly CancellationTokenSource _stopInitiated;
    private Task? _stateExecution;
    private NotificationEventType? _lastDbState;
    private DateTime _lastLicenseCheck;

    public WriterHostedService(WriterInstanceState state, IWriterSettingsReader writerSettingsReader,
        ILicenseService licenseService, LoggedComponent loggedComponent,
        ILogger<WriterHostedService> logger)
    {
        _state = state;
        _writerSettingsReader = writerSettingsReader;
        _licenseService = licenseService;
        _loggedComponent = loggedComponent;
        _logger = logger;
        _stopInitiated = new CancellationTokenSource();
        _lastLicenseCheck = DateTime.Now.Subtract(TimeSpan.FromMinutes(100));
    }


    public Task StartAsync(CancellationToken cancellationToken)
    {
        _stateExecution = Task.Run(ProcessState, cancellationToken);
        return Task.CompletedTask;
    }

    public async Task StopAsync(CancellationToken cancellationToken)
    {
        await _stopInitiated.CancelAsync();
        if (_stateExecution != null)
            await Task.WhenAny(_stateExecution, Task.Delay(-1, cancellationToken));
    }

    async Task ProcessState()
    {
        while (!_stopInitiated.IsCancellationRequested)
        {
            // A cancellation during either delay throws out of the loop rather than reaching the
            // catch below.
            await Task.Delay(TimeSpan.FromMinutes(5), _stopInitiated.Token);
            try
            {
                await RefreshDatabaseState(_stopInitiated.Token);
                await CheckLicense(_stopInitiated.Token);
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to process state.");
            }

            await Task.Delay(TimeSpan.FromDays(1), _stopInitiated.Token);
        }
    }

    async Task CheckLicense(CancellationToken stopToken)
    {
        // With the initial timestamp 100 minutes back, the first call, five minutes after start,
        // sees about 105 minutes, below a day, and skips.
        if ((DateTime.Now - _lastLicenseCheck).TotalMinutes < TimeSpan.FromDays(1).TotalMinutes)
            return;

        try
        {
            var settings = _writerSettingsReader.GetSettings();
            await _licenseService.VerifyAndUpdateLicense(_state.DatabaseName, 
                settings.InstanceName ?? string.Empty, _logger, stopToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to check license.");
        }

        var random = new Random();
        // Random.Next excludes its upper bound, so the next check waits a day plus 50 to 999
        // minutes.
        _lastLicenseCheck = DateTime.Now + TimeSpan.FromMinutes(random.Next(50, 1000));
    }

    public void Dispose()
    {
        _stopInitiated.Cancel();
        _stopInitiated.Dispose();
    }
}
