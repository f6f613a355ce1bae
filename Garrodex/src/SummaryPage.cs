/// <summary>
/// A CommandSettings2 subclass that declares no members of its own.
/// </summary>
internal sealed class SummaryPage : CommandSettings2
{
}
