using System;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

namespace LORSAVIA.MaxDb.Dbm.Backup
{
    public static class ActionWithTimeout
    {
        /// <summary>
        /// Runs the action and waits for it at most the timeout; a failure of the action is thrown
        /// as it is, and one that takes longer ends in a TimeoutException naming the action.
        /// </summary>
        public static void Run(TimeSpan timeout, string name, Action action)
        {
            var task = Task.Run(action);
            try
            {
                if (!task.Wait(timeout))
                    throw new TimeoutException(string.Format("{0} did not finish within {1}", name, timeout));
            }
            catch (AggregateException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
        }
    }
}
