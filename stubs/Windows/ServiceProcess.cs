// Stand-in for the Windows service control manager (System.ServiceProcess), a host part. A service
// is installed as on Windows under HKLM\SYSTEM\CurrentControlSet\Services\<name> with its ImagePath
// (the registry stand-in). Start runs that command line; the started process's ServiceBase.Run
// records its state in <host folder>/scm/<name>.status and takes stop and custom commands on the
// socket <name>.sock there. A service whose process is gone is Stopped.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Win32;

namespace System.ServiceProcess
{
    /// <summary>
    /// Windows also has paused and continue-pending states, which this stub never reports.
    /// </summary>
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4
    }

    public class TimeoutException : SystemException
    {
        public TimeoutException(string message) : base(message) { }
    }

    public class ServiceController : IDisposable
    {
        internal const string ServicesKey = @"SYSTEM\CurrentControlSet\Services";

        public ServiceController(string name)
        {
            ServiceName = name;
        }

        public string ServiceName { get; }

        public ServiceControllerStatus Status
        {
            // Each read here checks the registry and state files anew; the Windows class caches
            // the status until Refresh is called.
            get
            {
                using (var key = Registry.LocalMachine.OpenSubKey(ServicesKey + "\\" + ServiceName))
                    if (key?.GetValue("ImagePath") == null) throw new InvalidOperationException($"Service {ServiceName} was not found on computer '.'.");
                var pidFile = StatePath(ServiceName, ".pid");
                if (!File.Exists(pidFile) || !IsAlive(int.Parse(File.ReadAllText(pidFile)))) return ServiceControllerStatus.Stopped;
                var statusFile = StatePath(ServiceName, ".status");
                return File.Exists(statusFile) ? Enum.Parse<ServiceControllerStatus>(File.ReadAllText(statusFile)) : ServiceControllerStatus.StartPending;
            }
        }

        public static ServiceController[] GetServices()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(ServicesKey))
                return (key?.GetSubKeyNames() ?? new string[0]).Select(name => new ServiceController(name)).ToArray();
        }

        public void Start()
        {
            if (Status != ServiceControllerStatus.Stopped) throw new InvalidOperationException($"Service {ServiceName} is already running.");
            string imagePath;
            using (var key = Registry.LocalMachine.OpenSubKey(ServicesKey + "\\" + ServiceName))
                imagePath = (string)key.GetValue("ImagePath");
            var quoted = imagePath.StartsWith("\"");
            var end = quoted ? imagePath.IndexOf('"', 1) : imagePath.IndexOf(' ');
            var file = end < 0 ? imagePath.Trim('"') : imagePath.Substring(quoted ? 1 : 0, end - (quoted ? 1 : 0));
            var arguments = end < 0 ? "" : imagePath.Substring(end + 1).Trim();
            File.Delete(StatePath(ServiceName, ".status"));
            // a service has no console: it keeps none of the starting program's standard streams
            var process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(Path.GetFullPath(file)), RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true });
            process.StandardInput.Close();
            process.StandardOutput.Close();
            process.StandardError.Close();
            File.WriteAllText(StatePath(ServiceName, ".pid"), process.Id.ToString());
        }

        public void Stop()
        {
            // Windows throws InvalidOperationException when the service is not running; this stub
            // then returns without doing anything.
            if (Status == ServiceControllerStatus.Running) Send("stop");
        }

        /// <summary>Runs the service's custom-command handler with the command and waits for it.</summary>
        public void ExecuteCommand(int command)
        {
            if (Status != ServiceControllerStatus.Running) throw new InvalidOperationException($"Service {ServiceName} is not running.");
            Send(command.ToString());
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus) => WaitForStatus(desiredStatus, Timeout.InfiniteTimeSpan);

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            var watch = Stopwatch.StartNew();
            while (Status != desiredStatus)
            {
                if (timeout != Timeout.InfiniteTimeSpan && watch.Elapsed > timeout) throw new TimeoutException($"Time out has expired and the operation has not been completed.");
                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
        }

        private void Send(string request)
        {
            using (var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified))
            {
                socket.Connect(new UnixDomainSocketEndPoint(StatePath(ServiceName, ".sock")));
                using (var stream = new NetworkStream(socket))
                using (var reader = new StreamReader(stream))
                {
                    stream.Write(Encoding.UTF8.GetBytes(request + "\n"));
                    var reply = reader.ReadLine();
                    if (reply != "ok") throw new InvalidOperationException($"Service {ServiceName}: {reply}");
                }
            }
        }

        private static bool IsAlive(int pid)
        {
            try
            {
                using (var process = Process.GetProcessById(pid))
                    return !process.HasExited;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        internal static string StatePath(string serviceName, string extension)
        {
            var folder = Path.Combine(WindowsHost.HostFolder.Root, "scm");
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, serviceName + extension);
        }
    }

    /// <summary>The service side: runs a service until it is stopped.</summary>
    public class ServiceBase
    {
        public string ServiceName { get; set; }

        protected virtual void OnStart(string[] args) { }

        protected virtual void OnStop() { }

        protected virtual void OnCustomCommand(int command) { }

        public static void Run(ServiceBase service)
        {
            var socketPath = ServiceController.StatePath(service.ServiceName, ".sock");
            var statusPath = ServiceController.StatePath(service.ServiceName, ".status");
            File.Delete(socketPath);
            using (var listener = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified))
            {
                listener.Bind(new UnixDomainSocketEndPoint(socketPath));
                listener.Listen(5);
                // OnStart gets the process's own command-line arguments here; on Windows it gets
                // those passed to Start, none for Start without arguments.
                service.OnStart(Environment.GetCommandLineArgs().Skip(1).ToArray());
                SetStatus(statusPath, ServiceControllerStatus.Running);
                var stopped = false;
                while (!stopped)
                {
                    using (var client = listener.Accept())
                    using (var stream = new NetworkStream(client))
                    using (var reader = new StreamReader(stream))
                    {
                        var request = reader.ReadLine();
                        string reply = "ok";
                        try
                        {
                            if (request == "stop")
                            {
                                SetStatus(statusPath, ServiceControllerStatus.StopPending);
                                service.OnStop();
                                stopped = true;
                            }
                            else service.OnCustomCommand(int.Parse(request));
                        }
                        catch (Exception ex)
                        {
                            reply = ex.Message.Replace('\n', ' ');
                        }
                        stream.Write(Encoding.UTF8.GetBytes(reply + "\n"));
                    }
                }
                SetStatus(statusPath, ServiceControllerStatus.Stopped);
            }
            File.Delete(socketPath);
        }

        /// <summary>Replaces the status file whole, so that a controller never reads it half written.</summary>
        private static void SetStatus(string statusPath, ServiceControllerStatus status)
        {
            File.WriteAllText(statusPath + ".new", status.ToString());
            File.Move(statusPath + ".new", statusPath, true);
        }
    }
}

namespace WindowsHost
{
    /// <summary>What "sc create" and "sc delete" do: record a service and its command line, or remove it.</summary>
    public static class ServiceControlManager
    {
        public static void Install(string serviceName, string imagePath)
        {
            // sc create also records the start type, service type and account; this stub records
            // only ImagePath.
            using (var key = Registry.LocalMachine.CreateSubKey(System.ServiceProcess.ServiceController.ServicesKey + "\\" + serviceName))
                key.SetValue("ImagePath", imagePath);
        }

        public static void Uninstall(string serviceName)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(System.ServiceProcess.ServiceController.ServicesKey, true))
                key?.DeleteSubKeyTree(serviceName);
        }
    }
}
