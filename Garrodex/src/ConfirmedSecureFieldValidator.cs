/// <summary>
/// SecureFieldValidator subclass that adds one private boolean field, _confirmed.
/// </summary>
internal sealed class ConfirmedSecureFieldValidator : SecureFieldValidator
{
    private bool _confirmed;
}
