/*
 * A generic component for any CommandSettings2 type that holds an executor, cache storage and
 * status check, and reads its job list from the cache.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

internal sealed class JobScheduleProvider<T> : ComponentBase<T> where T : CommandSettings2
{
    private readonly ICommandExecutor<T> _executor;
    private readonly CacheStorage _cacheStorage;
    private readonly IStatusCheck _statusCheck;

    public JobScheduleProvider(ICommandExecutor<T> executor, CacheStorage cacheStorage, IStatusCheck statusCheck )
    {
        _executor = executor;
        _statusCheck = statusCheck;
        _cacheStorage = cacheStorage;
    }

    /// <summary>
    /// Awaits the cache storage call and hands back its sequence of bo items unchanged.
    /// </summary>
    private async Task<IEnumerable<bo>> LoadJobsAsync()
    {
        return await _cacheStorage.__n181451809a8322471f534be3();
    }
}
