/// <summary>
/// SecureFieldValidator subclass adding one nullable prompt-text string field.
/// </summary>
internal sealed class PromptSettings : SecureFieldValidator
{
    private string? _promptText;
}
