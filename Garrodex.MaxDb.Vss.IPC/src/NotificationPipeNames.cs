namespace Garrodex.MaxDb.Vss.IPC;

/// <summary>
/// Control pipe names for inter-process communication with WelviFen_Watchdog.
/// </summary>
public static class NotificationPipeNames
{
    /// <summary>
    /// Both processes must use this exact name, or they never connect.
    /// </summary>
    public const string ControlPipe = "WelviFen.Watchdog.Notifications";
}
