/// <summary>
/// Value source that can report availability, return its current object and be reset.
/// </summary>
internal interface IValueSource
{
    bool IsAvailable();
    object Current();
    void Reset();
}
