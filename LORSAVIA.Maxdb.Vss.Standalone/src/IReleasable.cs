/// <summary>
/// Single-method contract for releasing whatever an implementer holds.
/// </summary>
internal interface IReleasable
{
    void Release();
}
