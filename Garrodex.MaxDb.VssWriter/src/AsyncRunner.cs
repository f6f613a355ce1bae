/*
 * Provides a synchronization context that queues each posted callback with its state in a blocking
 * collection, for a consumer to drain on one thread. When counting is enabled, OperationStarted
 * and OperationCompleted track outstanding async operations with interlocked updates, and the
 * count returning to zero calls Complete. Synchronous Send is refused.
 */
using System.Threading.Tasks;
using System;
using System.Threading;
using System.Collections.Concurrent;

public static partial class AsyncRunner
{

    /// <summary>
    /// Captured once, when the type is initialized, from whichever scheduler is current at that
    /// moment.
    /// </summary>
    private static TaskScheduler _concurrentScheduler =
        TaskScheduler.Current;

    /// <summary>
    /// A custom synchronization context that lets us know when all work has been completed, including "child" tasks
    /// </summary>
    public sealed partial class SingleThreadSyncContext : SynchronizationContext
    {
        private int _operationCount;


        private readonly bool _enableCount;

        private readonly BlockingCollection<
            System.Collections.Generic.KeyValuePair<SendOrPostCallback, object>>
            _items =
                new BlockingCollection<System.Collections.Generic.KeyValuePair<SendOrPostCallback, object>>();

        internal SingleThreadSyncContext(bool enableCount)
        {
            _enableCount = enableCount;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            // Once adding has been marked complete, further posts throw instead of being queued.
            if (!_items.IsAddingCompleted)
                _items.Add(new System.Collections.Generic.KeyValuePair<SendOrPostCallback, object>(d, state));
            else
                throw new InvalidOperationException(
                    "The custom synchronization context doesn't support Send, only Post");
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            throw new NotSupportedException("Synchronous send is not supported by this synchronization context.");
        }

        public override void OperationStarted()
        {
            if (_enableCount)
                Interlocked.Increment(ref _operationCount);
        }

        public override void OperationCompleted()
        {
            // Only the decrement that lands exactly on zero triggers Complete; with counting
            // disabled, Complete is never called from here.
            if (_enableCount &&
                Interlocked.Decrement(ref _operationCount) == 0)
                Complete();
        }
    }
}
