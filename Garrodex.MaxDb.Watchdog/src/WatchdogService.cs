/*
 * Watches Windows services whose names start with the VSS Writer prefix and restarts those set to
 * automatic start that are found stopped. ExecuteAsync first applies SCM failure actions through
 * sc.exe, then polls on a fixed interval. CheckServices enumerates services, prunes state for
 * vanished ones and hands each to CheckService. A stopped service gets a ServiceMonitorState, is
 * left alone for a grace period, then is restarted up to the retry limit with growing gaps.
 * NotificationDistributor is told once when handling begins, and again with widening gaps after
 * the retries run out.
 */
using System.Runtime.Versioning;
using System.ServiceProcess;
using Garrodex.MaxDb.Vss;
using Garrodex.MaxDb.Vss.IPC;
using Garrodex.MaxDb.Watchdog.Notifications;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Garrodex.MaxDb.Watchdog;

/// <summary>
/// Per-service record that lives from the check that first finds a service stopped until the
/// service is seen running, restarts successfully or disappears; removing it resets every counter.
/// </summary>
internal class ServiceMonitorState
{
    /// <summary>
    /// Indexed by RetryCount - 1. After failed attempt 1 the next retry waits 15 min, after attempt
    /// 2 it waits 30 min, and from attempt 3 on it waits 60 min.
    /// </summary>
    private static readonly TimeSpan[] BackoffIntervals =
    [
        TimeSpan.FromMinutes(15),
        TimeSpan.FromMinutes(30),
        TimeSpan.FromMinutes(60)
    ];

    private static readonly TimeSpan[] NotifyBackoffIntervals =
    [
        TimeSpan.FromHours(1),
        TimeSpan.FromHours(4),
        TimeSpan.FromHours(24)
    ];

    public DateTime FirstSeenDown { get; set; }
    public int RetryCount { get; set; }
    public DateTime NextRetryAfter { get; set; }
    public DateTime LastWarningLog { get; set; }
    public bool ServiceDownNotified { get; set; }
    public int RestartFailedNotifyCount { get; set; }

    /// <summary>
    /// With RetryCount 0 the index is -1 and the result is zero, while counts beyond the table keep
    /// returning the last entry.
    /// </summary>
    public TimeSpan GetBackoffInterval()
    {
        var index = Math.Min(RetryCount - 1, BackoffIntervals.Length - 1);
        return index < 0 ? TimeSpan.Zero : BackoffIntervals[index];
    }

    public TimeSpan GetNotifyBackoffInterval()
    {
        var index = Math.Min(RestartFailedNotifyCount, NotifyBackoffIntervals.Length - 1);
        return index < 0 ? TimeSpan.FromHours(1) : NotifyBackoffIntervals[index];
    }
}

/// <summary>
/// Monitors WelviFen VSS Writer service instances and restarts crashed services.
/// </summary>
[SupportedOSPlatform("windows")]
internal class WatchdogService : BackgroundService
{
    private const string ServicePrefix = "WelviFen.VssWriter";
    /// <summary>
    /// Keyed by the service name as the controller reports it and touched only by the polling loop,
    /// one cycle at a time.
    /// </summary>
    private readonly Dictionary<string, ServiceMonitorState> _trackedServices;
    private readonly TimeSpan _checkInterval;
    private readonly TimeSpan _gracePeriod;
    private readonly int _maxRetries;
    private readonly TimeSpan _startupDelay;
    private readonly NotificationDistributor _notificationDistributor;
    private readonly ILogger<WatchdogService> _logger;

    public WatchdogService(
        IConfiguration configuration,
        NotificationDistributor notificationDistributor,
        ILogger<WatchdogService> logger)
    {
        _notificationDistributor = notificationDistributor;
        _logger = logger;
        _trackedServices = new Dictionary<string, ServiceMonitorState>();
        // Defaults when the keys are absent: check every 2 min, 5 min grace, 3 restart attempts
        // and a 2 min startup delay.
        _checkInterval = TimeSpan.FromMinutes(
            configuration.GetValue("Watchdog:CheckIntervalMinutes", 2));
        _gracePeriod = TimeSpan.FromMinutes(
            configuration.GetValue("Watchdog:GracePeriodMinutes", 5));
        _maxRetries = configuration.GetValue("Watchdog:MaxRetries", 3);
        _startupDelay = TimeSpan.FromMinutes(
            configuration.GetValue("Watchdog:StartupDelayMinutes", 2));
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // BackgroundService runs ExecuteAsync inline until its first await, so yielding keeps the
        // work below from holding up host start-up.
        await Task.Yield();

        // This runs before the interval check, so recovery actions are set even when polling is
        // disabled.
        await ApplyScmRecoverySettings();

        if (_checkInterval <= TimeSpan.Zero)
        {
            _logger.LogInformation("Watchdog service monitoring disabled (CheckIntervalMinutes = 0)");
            return;
        }

        _logger.LogInformation(
            "Watchdog service started. Check interval: {Interval} min, grace period: {Grace} min, startup delay: {Delay} min",
            _checkInterval.TotalMinutes, _gracePeriod.TotalMinutes,
            _startupDelay.TotalMinutes);

        if (_startupDelay > TimeSpan.Zero)
        {
            _logger.LogInformation("Waiting {Delay} min before starting service checks",
                _startupDelay.TotalMinutes);

            await Task.Delay(_startupDelay, stoppingToken);
        }

        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                // A failing cycle is logged, and the loop still waits the normal interval before
                // the next one.
                await CheckServices(stoppingToken);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error during service check cycle");
            }

            await Task.Delay(_checkInterval, stoppingToken);
        }
    }

    private async Task CheckServices(CancellationToken cancellationToken)
    {
        // GetServices returns controllers for every service, not just the matching ones, so the
        // finally block disposes all of them.
        var allServices = ServiceController.GetServices();
        try
        {
            // Prune state for services that no longer exist
            var currentServices = allServices
                .Where(s => s.ServiceName.StartsWith(ServicePrefix, StringComparison.OrdinalIgnoreCase))
                .ToList();
            var currentNames = currentServices.Select(s => s.ServiceName).ToHashSet(StringComparer.OrdinalIgnoreCase);

            // The stale keys are copied first because removing from a dictionary while enumerating
            // its keys throws.
            foreach (var staleKey in _trackedServices.Keys.Where(k => !currentNames.Contains(k)).ToList())
            {
                _trackedServices.Remove(staleKey);
            }

            foreach (var service in currentServices)
            {
                try
                {
                    // Errors are caught per service so one failure does not skip the rest of the
                    // cycle.
                    await CheckService(service, cancellationToken);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error checking service {ServiceName}", service.ServiceName);
                }
            }
        }
        finally
        {
            foreach (var s in allServices)
            {
                s.Dispose();
            }
        }
    }

    private async Task CheckService(ServiceController service, CancellationToken cancellationToken)
    {
        // Only monitor services configured for automatic start
        if (service.StartType != ServiceStartMode.Automatic)
            return;

        // Being seen running clears tracking, so a later stop starts a fresh grace period with
        // counters at zero.
        if (service.Status == ServiceControllerStatus.Running)
        {
            // Service recovered - remove from tracking
            if (_trackedServices.Remove(service.ServiceName))
            {
                _logger.LogInformation("Service {ServiceName} is running again", service.ServiceName);
            }
            return;
        }

        // Pending, paused and other transitional states leave the state untouched until a later
        // cycle sees Stopped or Running.
        if (service.Status != ServiceControllerStatus.Stopped)
            return;

        var now = DateTime.UtcNow;

        if (!_trackedServices.TryGetValue(service.ServiceName, out var state))
        {
            // The first sighting only records the time. With 2-minute checks and a 5-minute grace,
            // a service first seen at 0 is skipped at 2 and 4 and handled at 6 minutes.
            state = new ServiceMonitorState { FirstSeenDown = now };
            _trackedServices[service.ServiceName] = state;
            _logger.LogWarning("Service {ServiceName} found stopped. Starting grace period",
                service.ServiceName);
            return;
        }

        // Grace period not yet elapsed
        if (now - state.FirstSeenDown < _gracePeriod)
            return;

        // In backoff window
        if (now < state.NextRetryAfter)
            return;

        // Sent once per tracking period, on the first check past the grace period, since
        // NextRetryAfter starts at DateTime.MinValue.
        if (!state.ServiceDownNotified)
        {
            state.ServiceDownNotified = true;
            await _notificationDistributor.ProcessEvent(new NotificationEvent
            {
                EventType = NotificationEventType.ServiceStopped,
                DbName = service.ServiceName,
                Message = $"Service {service.ServiceName} is stopped" +
                          (_maxRetries > 0 ? " and will be restarted." : ". Automatic restart is disabled."),
                Severity = NotificationSeverity.Error
            }, cancellationToken);
        }

        // 0 = disabled, skip restart
        if (_maxRetries <= 0)
            return;

        // Worked run with 3 retries: attempt 1 comes right after the grace period, then attempts 2
        // and 3 follow gaps of 15 and 30 min. After attempt 3 fails, 60 min is added, and the
        // first check past that lands here.
        if (state.RetryCount >= _maxRetries)
        {
            // Max retries reached - notify with backoff until recovery
            if (now - state.LastWarningLog <= state.GetNotifyBackoffInterval())
                return;

            // LastWarningLog starts at MinValue, so the first alert goes out at once. The count
            // rises before the next comparison, so the second alert needs more than 4 h and later
            // ones more than 24 h each.
            _logger.LogWarning(
                "Service {ServiceName} remains stopped after {RetryCount} restart attempts. Manual intervention required",
                service.ServiceName, state.RetryCount);
            state.LastWarningLog = now;
            state.RestartFailedNotifyCount++;
            await _notificationDistributor.ProcessEvent(new NotificationEvent
            {
                EventType = NotificationEventType.ServiceRestartFailed,
                DbName = service.ServiceName,
                Message = $"Service {service.ServiceName} remains stopped after {state.RetryCount} restart attempts. Manual intervention required.",
                Severity = NotificationSeverity.Critical
            }, cancellationToken);
            return;
        }

        // The retry is counted before the attempt, so a restart that throws still uses up one of
        // the retries.
        state.RetryCount++;

        _logger.LogInformation(
            "Attempting to restart service {ServiceName} (attempt {Attempt}/{MaxRetries})",
            service.ServiceName, state.RetryCount, _maxRetries);

        try
        {
            // The blocking start and wait run on the thread pool. The token only prevents
            // scheduling and does not stop an attempt already running.
            await Task.Run(() =>
            {
                service.Start();
                // Throws if the service is not Running within 30 s, which sends the attempt to the
                // failure branch.
                service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
            }, cancellationToken);

            _logger.LogInformation("Service {ServiceName} restarted successfully", service.ServiceName);
            _trackedServices.Remove(service.ServiceName);
        }
        catch (Exception ex)
        {
            // The delay counts from the time taken at the start of this check, not from when the
            // attempt failed.
            state.NextRetryAfter = now + state.GetBackoffInterval();

            _logger.LogError(ex,
                "Failed to restart service {ServiceName} (attempt {Attempt}/{MaxRetries}). Next retry after {NextRetry}",
                service.ServiceName, state.RetryCount, _maxRetries, state.NextRetryAfter);
        }
    }

    /// <summary>
    /// Applies SCM recovery settings to services (idempotent - safe to re-apply).
    /// On service start: applies to self (WelviFen.Watchdog) and existing VSS Writer instances.
    /// </summary>
    private async Task ApplyScmRecoverySettings()
    {
        // The watchdog's own service gets the same recovery actions, and errors are handled inside
        // the call.
        await ApplyScmRecoveryToService("WelviFen.Watchdog");

        ServiceController[]? allServices = null;
        try
        {
            allServices = ServiceController.GetServices();
            var vssWriters = allServices
                .Where(s => s.ServiceName.StartsWith(ServicePrefix, StringComparison.OrdinalIgnoreCase))
                .ToList();

            foreach (var sc in vssWriters)
            {
                await ApplyScmRecoveryToService(sc.ServiceName);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error applying SCM recovery settings to existing services");
        }
        finally
        {
            if (allServices is not null)
            {
                foreach (var s in allServices)
                    s.Dispose();
            }
        }
    }

    private async Task ApplyScmRecoveryToService(string serviceName)
    {
        try
        {
            // sc.exe failure actions restart the service after 30 s, 60 s and 120 s (given in
            // milliseconds) on successive failures, and the failure count resets after 86400 s,
            // one day.
            var actions = "restart/30000/restart/60000/restart/120000";
            var psi = new System.Diagnostics.ProcessStartInfo("SC.exe")
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            psi.ArgumentList.Add("failure");
            psi.ArgumentList.Add(serviceName);
            psi.ArgumentList.Add("reset=86400");
            psi.ArgumentList.Add($"actions={actions}");

            using var process = System.Diagnostics.Process.Start(psi);
            if (process is null)
            {
                _logger.LogWarning("Failed to start SC.exe for {ServiceName}", serviceName);
                return;
            }

            // Reading starts before the wait so a full output pipe cannot stall sc.exe while it is
            // waited on.
            var outputTask = process.StandardOutput.ReadToEndAsync();

            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
            try
            {
                // sc.exe gets 10 seconds. On timeout it is killed and its exit code is not
                // checked.
                await process.WaitForExitAsync(cts.Token);
            }
            catch (OperationCanceledException)
            {
                process.Kill();
                _logger.LogWarning("SC.exe timed out applying recovery settings to {ServiceName}", serviceName);
                return;
            }

            var output = await outputTask;

            if (process.ExitCode == 0)
            {
                _logger.LogInformation("Applied SCM recovery settings to {ServiceName}", serviceName);
            }
            else
            {
                _logger.LogWarning("Failed to apply SCM recovery to {ServiceName}: {Output}",
                    serviceName, output);
            }
        }
        catch (Exception ex)
        {
            // Failures are only logged as warnings, so the caller moves on to the next service.
            _logger.LogWarning(ex, "Error applying SCM recovery to {ServiceName}", serviceName);
        }
    }
}
