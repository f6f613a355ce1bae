/*
 * Controls the writer service for each database. Installing and uninstalling run the writer
 * executable with a command and the database name. Start, stop, status checks and custom commands
 * go through a ServiceController for the service named after the database. Synchronize wraps an
 * action in a named lock for that database's configuration.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;

namespace LORSAVIA.MaxDb.Vss
{
    internal class WriterServiceManager : IWriterServiceManager
    {
        private static void SelfManageService(string command, string databaseName)
        {
            // For database ABC and the install command, the arguments are "install -instance:ABC";
            // the process runs without a window, in the application's base directory.
            var serviceStartProcInfo = new ProcessStartInfo(
                @"WelviFen.VSSWriter.exe",
                $"{command} -instance:{databaseName}")
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            };
            // Blocks until the process exits; when Process.Start returns null, the wait is
            // skipped.
            using (var serviceStartProc = Process.Start(serviceStartProcInfo))
                serviceStartProc?.WaitForExit();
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
            using (var controller = GetServiceController(databaseName))
            {
                // Sends a numeric custom control code to the service.
                controller.ExecuteCommand(command);
            }
        }

        /// <summary>
        /// The service name is per database, e.g. database ABC gives "WelviFen.VssWriter$ABC".
        /// </summary>
        private static ServiceController GetServiceController(string databaseName)
        {
            return new ServiceController($"WelviFen.VssWriter${databaseName}");
        }

        public bool IsServiceInstalled(string databaseName)
        {
            var installed = false;
            try
            {
                using (var controller = GetServiceController(databaseName))
                {
                    // Reading Status queries the service, which throws when it does not exist; any
                    // exception counts as not installed.
                    var status = controller.Status;
                    installed = true;
                }
            }
            catch (Exception)
            {
            }
            return installed;
        }

        public void StopService(string databaseName)
        {
            using (var controller = GetServiceController(databaseName))
            {
                // Stop here, like Start below, blocks with no timeout until the target status is
                // reached.
                controller.Stop();
                controller.WaitForStatus(ServiceControllerStatus.Stopped);
            }
        }

        public bool IsServiceRunning(string databaseName)
        {
            // Checking installation first makes a missing service return false instead of
            // throwing; only Running counts, so pending states give false.
            if (!IsServiceInstalled(databaseName))
            {
                return false;
            }
            using (var controller = GetServiceController(databaseName))
            {
                if (controller.Status == ServiceControllerStatus.Running)
                {
                    return true;
                }
            }
            return false;
        }

        public void StartService(string databaseName)
        {
            using (var controller = GetServiceController(databaseName))
            {
                controller.Start();
                controller.WaitForStatus(ServiceControllerStatus.Running);
            }
        }

        /// <summary>
        /// One named mutex per database, e.g. "WelviFenVSSWriterConfigLock_ABC". A false result is
        /// raised as a TimeoutException.
        /// </summary>
        public void Synchronize(string databaseName, Action action)
        {
            var success = InterprocessCommunication.MutexSynchronize(InterprocessCommunication.ConfigMutexPrefix+databaseName, action);
            if (!success)
            {
                throw new System.TimeoutException(@"Timeout waiting for exclusive access to configuration");
            }
        }
    }
}
