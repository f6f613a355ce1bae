/*
 * Controls the writer service for each database: installing, starting, stopping, sending numeric
 * commands, and running actions under Synchronize.
 */
using System;

namespace Sellalor.MaxDb.Vss
{
    internal interface IWriterServiceManager
    {
        void InstallService(string databaseName);

        bool IsServiceInstalled(string databaseName);
        void StopService(string databaseName);
        bool IsServiceRunning(string databaseName);
        void StartService(string databaseName);
        /// <summary>
        /// ConnectCommandHandler runs its connect and service setup in one call to this method, and
        /// its credentials save in a separate call.
        /// </summary>
        void Synchronize(string databaseName, Action action);
        void UninstallService(string databaseName);
        void SendCommand(string databaseName, int command);
    }
}
