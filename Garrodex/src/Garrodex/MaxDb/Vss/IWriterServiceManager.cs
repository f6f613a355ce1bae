/*
 * Declares control of the writer service, keyed by database name: install, query, start, stop,
 * uninstall, run an action under Synchronize, and send a numeric control code.
 */
using System;

namespace Garrodex.MaxDb.Vss
{
    interface IWriterServiceManager
    {
        void InstallService(string databaseName);
        bool IsServiceInstalled(string databaseName);
        void StopService(string databaseName);
        bool IsServiceRunning(string databaseName);
        void StartService(string databaseName);
        void Synchronize(string databaseName, Action action);
        void UninstallService(string databaseName);
        void SendCommand(string databaseName, int command);
    }
}
