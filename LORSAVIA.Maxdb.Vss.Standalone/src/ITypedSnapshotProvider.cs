/// <summary>
/// Snapshot provider whose GetSnapshot hides the base one, returning typed, releasable snapshots.
/// </summary>
internal interface ITypedSnapshotProvider<T> : ISnapshotProvider
{
    new IValueSnapshot<T> GetSnapshot();
}
