/// <summary>
/// Settings type that adds one nullable int field, _retryCount, to SettingsBase.
/// </summary>
internal sealed class RetryPolicySettings : SettingsBase
{
    private int? _retryCount;
}
