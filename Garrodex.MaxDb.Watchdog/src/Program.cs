/*
 * Runs the watchdog as a Windows service host. It prepares a machine-wide data folder, layers JSON
 * settings read from the executable's folder, configures Serilog from those settings, and
 * registers the monitoring and notification services. The host runs until it is stopped, then Main
 * returns 0.
 */
using System.Runtime.Versioning;
using Garrodex.MaxDb.Vss;
using Garrodex.MaxDb.Watchdog.Notifications;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Serilog;
#pragma warning disable CA1416

namespace Garrodex.MaxDb.Watchdog;

[SupportedOSPlatform("windows")]

class Program
{
    /// <summary>
    /// Defines the entry point of the application.
    /// </summary>
    static async Task<int> Main(string[] args)
    {
        var dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Garrodex", "WelviFen", "Watchdog");

        Directory.CreateDirectory(dataPath);
        // With the data folder as the working directory, relative paths used later resolve there
        // instead of against the directory the process was started from.
        Environment.CurrentDirectory = dataPath;

        // Settings are looked up beside the executable, not in the working directory set above.
        var exePath = AppDomain.CurrentDomain.BaseDirectory;
        var settingsPath = Path.Combine(exePath, "settings.json");

        await Host.CreateDefaultBuilder(args)
            .ConfigureAppConfiguration(cfg =>
            {
                // defaultsettings.json must exist. settings.json is optional and is reloaded on
                // change, and its keys override the defaults because it is added later.
                cfg.AddJsonFile(Path.Combine(exePath, "defaultsettings.json"))
                    .AddJsonFile(settingsPath, true, true);
            })
            .UseSerilog((hostingContext, _, loggerConfiguration) =>
                loggerConfiguration.ReadFrom.Configuration(hostingContext.Configuration))
            .UseWindowsService(cfg =>
            {
                cfg.ServiceName = "WelviFen.Watchdog";
            })
            .ConfigureServices((hostContext, services) =>
            {
                services.AddHostedService<WatchdogService>();
                services.Configure<NotificationSettings>(
                    hostContext.Configuration.GetSection("Watchdog:Notifications"));

                var secretsDir = Path.Combine(dataPath, "sec");
                // A factory is needed because the secrets directory is a plain string the
                // container cannot supply. EmailTemplateRenderer can be registered further down
                // because factories resolve on first use.
                services.AddSingleton(sp => new NotificationChannelManager(
                    sp.GetRequiredService<IHttpClientFactory>(),
                    sp.GetRequiredService<EmailTemplateRenderer>(),
                    sp.GetRequiredService<ILoggerFactory>(),
                    secretsDir));
                // The interface resolves to the same manager instance, so both registrations share
                // one object and its state.
                services.AddSingleton<INotificationChannelProvider>(sp =>
                    sp.GetRequiredService<NotificationChannelManager>());
                services.AddHostedService<NotificationChannelConfigService>();
                services.AddSingleton<NotificationDistributor>();
                services.AddSingleton<EmailTemplateRenderer>();
                services.AddHostedService<NotificationPipeServer>();
                services.AddHttpClient();
            })
            .Build()
            .RunAsync();

        return 0;
    }
}
