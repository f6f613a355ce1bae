/*
 * Two custom actions stop the WelviFen writer services and later restart them, coordinating
 * through two static fields. StopRunningWriters stops the WelviFen.Watchdog service first if it is
 * running, then each running service whose name starts with WelviFen.VssWriter. It records the
 * writers it stopped in _stoppedServices and the watchdog in _watchdogWasRunning. StartWriters
 * restarts only those recorded writers and then the watchdog, so it relies on StopRunningWriters
 * having run earlier in the same process; with no list it starts every stopped writer. Both
 * actions fetch all service controllers and dispose them in a finally block.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using WixToolset.Dtf.WindowsInstaller;

namespace WelviFen.Installer {
    public class ManageVssWriterInstances {
        /// <summary>
        /// Stays null until StopRunningWriters runs; StartWriters reads null as "start every
        /// stopped writer" rather than "start none".
        /// </summary>
        private static List<string> _stoppedServices;
        private static bool _watchdogWasRunning;

        [CustomAction]
        public static ActionResult StopRunningWriters(Session session) {
            session.Log("Begin of action: StopRunningWriters");
            // Both fields are reset on every call, so a second run records only what that run
            // stops.
            _stoppedServices = new List<string>();
            _watchdogWasRunning = false;
            ServiceController[] services = null;
            try {
                services = ServiceController.GetServices();
                //stop watchdog first, so we can start all services uninterrupted again
                foreach (var service in services) {
                    if (!string.Equals(service.ServiceName, "WelviFen.Watchdog", StringComparison.OrdinalIgnoreCase))
                        continue;
                    // When the watchdog is found but not running, the loop ends with
                    // _watchdogWasRunning still false, so StartWriters leaves it alone.
                    if (service.Status != ServiceControllerStatus.Running)
                        break; //no, we do not run as service
                    try {
                        session.Log("Stopping watchdog service");
                        StopService(service);
                        _watchdogWasRunning = true;
                        session.Log("Watchdog service stopped");
                    } catch (Exception e) {
                        session.Log("ERROR: could not stop watchdog service. Message: " + e.Message);
                        // Returning here happens before any writer is touched.
                        return ActionResult.Failure; //this is blocking, messes up our version management
                    }
                    break;
                }

                foreach (var service in services) {
                    if (!service.ServiceName.StartsWith("WelviFen.VssWriter", StringComparison.OrdinalIgnoreCase))
                        continue;
                    session.Log($"Found VSS Writer '{service.ServiceName}'");
                    if (service.Status != ServiceControllerStatus.Running) {
                        session.Log($"Service '{service.ServiceName}' is not running. Skipping it.");
                        continue;
                    }
                    try {
                        session.Log($"Stopping service '{service.ServiceName}'");
                        StopService(service);
                        // A name is recorded only after StopService returns, that is, once the
                        // service has reached Stopped.
                        _stoppedServices.Add(service.ServiceName);
                        session.Log($"service '{service.ServiceName}' stopped");
                    } catch (Exception e) {
                        session.Log($"ERROR: could not stop service '{service.ServiceName}'. Message: {e.Message}");
                        // Writers stopped so far and the watchdog stay stopped, and their records
                        // remain for StartWriters.
                        return ActionResult.Failure;
                    }
                }
                session.Log("End of action: StopRunningWriters");
            } catch (Exception ex) {
                session.Log("ERROR: could not stop services. Message: " + ex.Message);
                return ActionResult.Failure;
            }
            finally {
                DisposeServices(services);
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Waits up to 60 seconds for Stopped; when that time passes, WaitForStatus throws
        /// System.ServiceProcess.TimeoutException, which callers treat as a stop failure.
        /// </summary>
        private static void StopService(ServiceController serviceController) {
            serviceController.Stop();
            serviceController.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 60));
        }

        [CustomAction]
        public static ActionResult StartWriters(Session session) {
            session.Log("Begin of action: StartWriters");
            if (_stoppedServices == null) {
                session.Log("List of stopped services not created. Action will start services by name.");
            }

            ServiceController[] services = null;
            try {
                services = ServiceController.GetServices();
                foreach (var service in services) {
                    if (!service.ServiceName.StartsWith("WelviFen.VssWriter", StringComparison.OrdinalIgnoreCase))
                        continue;
                    session.Log($"Found VSS Writer '{service.ServiceName}'");

                    // List.Contains compares case-sensitively, and both sides come from
                    // ServiceController.ServiceName.
                    if (_stoppedServices != null && !_stoppedServices.Contains(service.ServiceName)) {
                        session.Log($"Service '{service.ServiceName}' has not been stopped by installer. Skipping it.");
                        continue;
                    }

                    // A writer still in StopPending, or one already running, is not started.
                    if (service.Status != ServiceControllerStatus.Stopped) {
                        session.Log($"Service '{service.ServiceName}' is not stopped. Skipping it.");
                        continue;
                    }

                    try {
                        session.Log($"Starting service '{service.ServiceName}'");
                        service.Start();
                        service.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 30));
                        session.Log($"service '{service.ServiceName}' started");
                    } catch (Exception e) {
                        // A start failure is only logged; the loop goes on and the action still
                        // returns Success.
                        session.Log($"ERROR: could not start service '{service.ServiceName}'. Message: {e.Message}");
                    }
                }

                //start watchdog last
                if (_watchdogWasRunning) {
                    foreach (var service in services) {
                        if (!string.Equals(service.ServiceName, "WelviFen.Watchdog", StringComparison.OrdinalIgnoreCase))
                            continue;
                        if (service.Status != ServiceControllerStatus.Stopped) break;
                        try {
                            session.Log("Starting watchdog service");
                            service.Start();
                            service.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 30));
                            session.Log("Watchdog service started");
                        } catch (Exception e) {
                            session.Log("ERROR: could not start watchdog service. Message: " + e.Message);
                            //non-blocing
                        }
                        break;
                    }
                }
            } catch (Exception ex) {
                session.Log("ERROR: could not start services. Message: " + ex.Message);
                // Errors outside the per-service handlers, such as GetServices throwing, give
                // NotExecuted rather than Failure.
                return ActionResult.NotExecuted;
            } finally {
                DisposeServices(services);
            }

            session.Log("End of action: StartWriters");
            return ActionResult.Success;
        }

        /// <summary>
        /// Disposes every controller that GetServices returned, matched or not; the array is null
        /// when GetServices itself threw.
        /// </summary>
        private static void DisposeServices(ServiceController[] services) {
            if (services == null) return;
            foreach (var serviceController in services) {
                serviceController.Dispose();
            }
        }
    }
}
