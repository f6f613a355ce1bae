/*
 * Controls the per-database Windows service of the VSS writer. Install and uninstall run
 * WelviFen.VSSWriter.exe with the verb and an -instance argument, then wait for it to exit. The
 * other operations use a ServiceController named WelviFen.VssWriter$ plus the database name.
 * Synchronize serializes configuration work across processes with one named mutex per database.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;

namespace Sellalor.MaxDb.Vss
{
    internal class WriterServiceManager : IWriterServiceManager
    {
        private static void SelfManageService(string command, string databaseName)
        {
            // For a database PRD the arguments are "install -instance:PRD"; the process runs with
            // no window, from the application's base directory.
            var psi = new ProcessStartInfo("WelviFen.VSSWriter.exe", command + " -instance:" + databaseName)
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            };

            using (var process = Process.Start(psi))
            {
                // Process.Start may return null, and then there is nothing to wait for.
                process?.WaitForExit();
            }
        }

        public void InstallService(string databaseName)
        {
            SelfManageService("install", databaseName);
        }

        public void UninstallService(string databaseName)
        {
            SelfManageService("uninstall", databaseName);
        }

        public void SendCommand(string databaseName, int command)
        {
            using (ServiceController serviceController = GetServiceController(databaseName))
            {
                serviceController.ExecuteCommand(command);
            }
        }

        private static ServiceController GetServiceController(string databaseName)
        {
            // For a database PRD the service name is WelviFen.VssWriter$PRD.
            return new ServiceController("WelviFen.VssWriter$" + databaseName);
        }

        public bool IsServiceInstalled(string databaseName)
        {
            try
            {
                using (ServiceController serviceController = GetServiceController(databaseName))
                {
                    // Reading Status queries the service manager, which throws when no such
                    // service exists; any exception counts as not installed.
                    var _ = serviceController.Status;
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void StopService(string databaseName)
        {
            using (ServiceController serviceController = GetServiceController(databaseName))
            {
                serviceController.Stop();
                // WaitForStatus has no timeout here, so the call blocks until the service reports
                // Stopped.
                serviceController.WaitForStatus(ServiceControllerStatus.Stopped);
            }
        }

        public bool IsServiceRunning(string databaseName)
        {
            if (!IsServiceInstalled(databaseName))
            {
                return false;
            }

            using (ServiceController serviceController = GetServiceController(databaseName))
            {
                // Any state other than Running, including the pending states, returns false.
                if (serviceController.Status == ServiceControllerStatus.Running)
                {
                    return true;
                }
            }

            return false;
        }

        public void StartService(string databaseName)
        {
            using (ServiceController serviceController = GetServiceController(databaseName))
            {
                serviceController.Start();
                // With no timeout, the call blocks until the service reports Running.
                serviceController.WaitForStatus(ServiceControllerStatus.Running);
            }
        }

        public void Synchronize(string databaseName, Action action)
        {
            // The action runs under the mutex named for the database; a false result is reported
            // as a timeout.
            if (!InterprocessCommunication.MutexSynchronize("WelviFenVSSWriterConfigLock_" + databaseName, action))
                throw new System.TimeoutException("Timeout waiting for exclusive access to configuration");
        }

    }
}
