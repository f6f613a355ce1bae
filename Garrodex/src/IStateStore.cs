/// <summary>
/// Contract for named leases: acquire or try to acquire with a timeout, run work under a lease, and
/// set a lease count.
/// </summary>
internal interface IStateStore
{
    ValueTask AcquireLeaseAsync(string name, TimeSpan timeout);

    ValueTask TryAcquireLeaseAsync(string name, TimeSpan timeout);

    void RunWithLease(string name, Action action);

    ValueTask RunWithLeaseAsync(string name, Func<ValueTask> action);

    void SetLeaseCount(string name, int count);
}
