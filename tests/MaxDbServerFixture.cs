/*
 * Starts a MaxDB database manager server process for tests and shares one instance across every
 * test class in the "MaxDB" xUnit collection. The constructor finds a free loopback port,
 * publishes it in MAXDB_DBM_PORT, points WINDOWS_HOST_DIR at a new temporary folder, starts the
 * server and only then sets up the Java bridge. Start blocks until the server reports it is
 * listening. Logon opens authenticated sessions against it. Run launches a program from the test
 * output folder and returns its combined output and exit code.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security;
using LORSAVIA.MaxDb.Dbm;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// Runs the MaxDB database manager stand-in with the example seed on a free loopback port, and
    /// sets up the Java bridge stand-in that reaches it.
    /// </summary>
    public sealed class MaxDbServerFixture : IDisposable
    {
        public const string Database = "MAXDB1";
        /// <summary>
        /// Created once per fixture and kept across Restart, so data written before a restart is
        /// still there afterwards.
        /// </summary>
        private readonly string _dataFolder = Directory.CreateTempSubdirectory().FullName;
        private Process _server;

        public MaxDbServerFixture()
        {
            // Port 0 lets the operating system pick a free port; the listener only serves to learn
            // that number.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Environment.SetEnvironmentVariable("MAXDB_DBM_PORT", ((IPEndPoint)listener.LocalEndpoint).Port.ToString());
            // Stopped before Start so the server process can bind the same port.
            listener.Stop();
            Environment.SetEnvironmentVariable("WINDOWS_HOST_DIR", Directory.CreateTempSubdirectory().FullName);
            Start();
            // Runs after Start, so the bridge is set up only once the server is listening.
            JavaDbmBridge.Setup(new JavaBridgeSetup());
        }

        public static SecureString Secure(string text)
        {
            var secure = new SecureString();
            foreach (var c in text) secure.AppendChar(c);
            return secure;
        }

        /// <summary>
        /// Each call builds a new SecureString from the password.
        /// </summary>
        public AuthenticatedDbmSessionManager Logon(string user = "DBADMIN", string password = "secret") => new AuthenticatedDbmSessionManager("localhost", Database, user, Secure(password));

        /// <summary>Runs a program of bin/ from there, as a user types it; its output and exit code.</summary>
        public static (string Output, int ExitCode) Run(string program, params string[] args) => Run(program, (System.Collections.Generic.IEnumerable<string>)args);

        public static (string Output, int ExitCode) Run(string program, System.Collections.Generic.IEnumerable<string> args)
        {
            var start = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, program)) { WorkingDirectory = AppContext.BaseDirectory, RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true };
            foreach (var arg in args) start.ArgumentList.Add(arg);
            using (var process = Process.Start(start))
            {
                // Closing input right away makes a program that prompts see end of input rather
                // than wait forever.
                process.StandardInput.Close();
                // Standard error is drained in the background while standard output is read, so
                // neither pipe can fill and stall the child; the result puts all standard output
                // before all standard error.
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (output + error.Result, process.ExitCode);
            }
        }

        public void Restart()
        {
            // Kills the current server, then starts a new one on the same data folder and port.
            Dispose();
            Start();
        }

        private void Start()
        {
            var folder = AppContext.BaseDirectory;
            _server = Process.Start(new ProcessStartInfo("dotnet") { ArgumentList = { Path.Combine(folder, "MaxDbServer.dll"), _dataFolder, Path.Combine(folder, "example-seed.json"), Path.Combine(folder, "offline-seed.json") }, RedirectStandardOutput = true });
            // Skips startup lines until one begins with "listening"; a null line means the output
            // ended before that, which throws.
            while (!(_server.StandardOutput.ReadLine() ?? throw new InvalidOperationException("MaxDB stand-in did not start")).StartsWith("listening")) { }
        }

        public void Dispose()
        {
            _server.Kill();
            _server.WaitForExit();
        }
    }

    /// <summary>
    /// Test classes marked with the "MaxDB" collection share a single fixture instance.
    /// </summary>
    [CollectionDefinition("MaxDB")]
    public class MaxDbCollection : ICollectionFixture<MaxDbServerFixture>
    {
    }
}
