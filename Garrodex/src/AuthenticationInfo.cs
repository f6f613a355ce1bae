/// <summary>
/// Adds a nullable account-name string and an authenticated flag to AuthBase.
/// </summary>
internal sealed class AuthenticationInfo : AuthBase
{
    private string? _accountName;
    private bool _authenticated;
}
