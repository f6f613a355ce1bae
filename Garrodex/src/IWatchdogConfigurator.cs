/*
 * Contract that applies watchdog settings together with notification settings in a single call.
 */
using Garrodex.MaxDb.Vss;

internal interface IWatchdogConfigurator
{
    void Configure(WatchdogSettings watchdogSettings, NotificationSettings notificationSettings);
}
