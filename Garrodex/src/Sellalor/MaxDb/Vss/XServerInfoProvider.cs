/*
 * Reports whether the Windows service named XServer exists and whether it is running.
 */
using System;
using System.ServiceProcess;

namespace Sellalor.MaxDb.Vss
{
    internal class XServerInfoProvider : IXServerInfoProvider
    {
        private static ServiceController GetServiceController()
        {
            return new ServiceController("XServer");
        }

        public bool IsInstalled()
        {
            try
            {
                using (ServiceController serviceController = GetServiceController())
                {
                    // Reading Status throws when the service is absent; any exception is treated
                    // as not installed.
                    var _ = serviceController.Status;
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool IsRunning()
        {
            if (!IsInstalled())
            {
                return false;
            }

            using (ServiceController serviceController = GetServiceController())
            {
                // Stopped and pending states count as not running.
                if (serviceController.Status == ServiceControllerStatus.Running)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
