/// <summary>
/// Prompt model that declares no members of its own beyond PromptModelBase.
/// </summary>
internal sealed class DefaultPromptModel : PromptModelBase
{
}
