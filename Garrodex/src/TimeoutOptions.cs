/// <summary>
/// Settings class carrying one optional timeout as a nullable int field.
/// </summary>
internal sealed class TimeoutOptions : SettingsBase2
{
    private int? _timeout;
}
