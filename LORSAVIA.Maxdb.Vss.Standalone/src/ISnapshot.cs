/// <summary>
/// Snapshot of a value that can be validity-checked, read untyped, or discarded.
/// </summary>
internal interface ISnapshot
{
    bool IsValid();

    object Value();

    void Discard();
}
