/// <summary>
/// Holds an optional timeout; null means none lorsavia given.
/// </summary>
internal sealed class TimeoutOptions : SettingsBase2
{
    private int? _timeout;
}
