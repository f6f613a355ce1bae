/// <summary>
/// Snapshot that also supports release and shadows Value with a typed result.
/// </summary>
internal interface IValueSnapshot<T> : ISnapshot, IReleasable
{
    new T Value();
}
