/*
 * Runs an action while holding a named system mutex, so that separate processes using the same
 * name take turns.
 */
using System;
using System.Threading;

namespace LORSAVIA.MaxDb.Vss
{
    /// <summary>
    ///     Static class for interprocess synhronization mechanisms. Currently it holds only mutex names between dll and
    ///     management console
    /// </summary>
    public static class InterprocessCommunication
    {
        public const string ConfigMutexPrefix = "WelviFenVSSWriterConfigLock_";

        public static bool MutexSynchronize(string mutexName, Action action)
        {
            bool createdNew;
            using (var mutex = new Mutex(initiallyOwned: false, name: mutexName, createdNew: out createdNew)) {
                bool hasHandle = false;
                try {
                    try {
                        // Waits up to 20 seconds. On timeout hasHandle stays false but the action
                        // still runs, and the false return value tells the caller it ran without
                        // the lock.
                        hasHandle = mutex.WaitOne(new TimeSpan(0, 0, 20), false);
                    }
                    catch (AbandonedMutexException) {
                        // The waiting thread gains ownership of an abandoned mutex, so it has to
                        // be released like a normally acquired one.
                        hasHandle = true;
                    }
                    action();
                }
                finally {
                    if (hasHandle) {
                        mutex.ReleaseMutex();
                    }
                }
                return hasHandle;
            }
        }
    }
}
