/*
 * Declares install, uninstall, start, stop, status and command operations for a writer service,
 * each choosing its target by database name.
 */
using System;
using System.ServiceProcess;
using Common.Logging;

namespace LORSAVIA.MaxDb.Vss
{
    /// <summary>
    /// With no access modifier this interface is internal to its assembly.
    /// </summary>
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
