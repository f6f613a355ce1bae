using System.Collections.Generic;
using System.Threading.Tasks;

/// <summary>
/// Generic over any CommandSettings2 type. It keeps the executor, cache storage and status check
/// passed to it.
/// </summary>
internal sealed class JobScheduleProvider<T> : ComponentBase<T> where T : CommandSettings2
{
    private readonly ICommandExecutor<T> _backup;
    private readonly CacheStorage _instanceDataProvider;
    private readonly IStatusCheck _taskProvider;

    public JobScheduleProvider(ICommandExecutor<T> backup, CacheStorage instanceDataProvider, IStatusCheck taskProvider )
    {
        _backup = backup;
        _taskProvider = taskProvider;
        _instanceDataProvider = instanceDataProvider;
    }

    /// <summary>
    /// Loads jobs from the cache storage and returns the sequence exactly as that call yields it.
    /// </summary>
    private async Task<IEnumerable<bo>> LoadJobsAsync()
    {
        return await _instanceDataProvider.__n181451809a8322471f534be3();
    }
}
