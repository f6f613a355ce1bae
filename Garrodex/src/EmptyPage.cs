/// <summary>
/// A FormModelBase subclass that declares no members of its own.
/// </summary>
internal sealed class EmptyPage : FormModelBase
{
}
