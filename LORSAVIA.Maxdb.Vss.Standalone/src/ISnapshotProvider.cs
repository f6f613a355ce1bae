/// <summary>
/// Source that hands out snapshots through a single GetSnapshot method.
/// </summary>
internal interface ISnapshotProvider
{
    ISnapshot GetSnapshot();
}
