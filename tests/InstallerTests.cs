using System;
using System.Linq;
using System.IO;
using System.ServiceProcess;
using Microsoft.Win32;
using Xunit;

namespace Backend.Tests
{
    /// <summary>The installer's custom actions (004), run by the Windows Installer stand-in.</summary>
    [Collection("MaxDB")]
    public class InstallerTests
    {
        private static (string Output, int ExitCode) RunActions(params string[] actions) =>
            MaxDbServerFixture.Run("WixToolset.Dtf.WindowsInstaller", new[] { "WelviFen.Installer.dll" }.Concat(actions));

        /// <summary>
        /// Runs the writer program with a command such as install or uninstall for one instance;
        /// its output and exit code are not checked.
        /// </summary>
        private static void Writer(string command, string instance) => MaxDbServerFixture.Run("WelviFen.VSSWriter.exe", command, "-instance:" + instance);

        [Fact]
        public void StartWritersStartsTheWritersThatStopRunningWritersStopped()
        {
            var names = new[] { "INSTA", "INSTB" };
            foreach (var name in names)
            {
                Writer("install", name);
                using (var service = new ServiceController("WelviFen.VssWriter$" + name))
                {
                    service.Start();
                    // Waits at most 30 seconds; WaitForStatus throws TimeoutException if the
                    // writer is not Running by then.
                    service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                }
            }

            // a writer without saved credentials reports nothing at identify
            var backup = MaxDbServerFixture.Run("VssRequestor", "backup", "MaxDB VSS Instance Writer INSTA", "full").Output;
            Assert.Contains("<WriterMetadata />", backup);
            // it prepares no backup session, so the abort that follows has none to remove
            Assert.Contains("Abort: succeeded", backup);

            // Both actions run in one session, and the exit code is 0 only if both succeed, so
            // each writer must have been stopped and started again.
            var (log, exitCode) = RunActions("StopRunningWriters", "StartWriters");
            Assert.True(exitCode == 0, log);
            foreach (var name in names)
            {
                Assert.Contains($"service 'WelviFen.VssWriter${name}' stopped", log);
                using (var service = new ServiceController("WelviFen.VssWriter$" + name))
                {
                    Assert.Equal(ServiceControllerStatus.Running, service.Status);
                    service.Stop();
                    // Stopped before uninstall, so that no writer process is left running after
                    // the test.
                    service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                }
                Writer("uninstall", name);
            }
        }

        [Fact]
        public void MoveServicesAndMoveAppFolderMoveToTheNewInstallation()
        {
            Writer("install", "INSTC");
            // an image path whose opening quote is not its first character
            string oldImagePath;
            using (var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\WelviFen.VssWriter$INSTC", true))
            {
                oldImagePath = (string)key.GetValue("ImagePath");
                // Prefixing a space puts the opening quote at the second character.
                key.SetValue("ImagePath", " " + oldImagePath);
            }
            // A folder name unique to this run, so a folder left from an earlier run cannot
            // satisfy the move checks.
            var folderName = "Instance_" + Guid.NewGuid().ToString("N");
            var oldWriterFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"belraNia\WelviFen\VSSWriter\", folderName);
            Directory.CreateDirectory(oldWriterFolder);
            // empty vendor folders nested two deep are cleaned up whole
            var oldVendorFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "belraNia");
            Directory.CreateDirectory(Path.Combine(oldVendorFolder, "WelviFen", "VSSWriter"));

            // INSTALLFOLDER is passed as a session property to both actions.
            var (log, exitCode) = RunActions("MoveServices", "MoveAppFolder", "INSTALLFOLDER=/opt/newwriter");
            Assert.Equal(0, exitCode);
            // Split('"')[1] is the text between the first two quotes: for
            // "\"/a/WelviFen.VssWriter.exe\" -instance:INSTC" it is /a/WelviFen.VssWriter.exe.
            Assert.Contains($"moving service from '{oldImagePath.Split('"')[1]}' to", log);
            Assert.Contains("moving writer folder " + folderName, log);
            Assert.False(Directory.Exists(oldVendorFolder), log);
            // The writer folder now lies under the new vendor folder "garrodex".
            Assert.True(Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"garrodex\WelviFen\VSSWriter\", folderName)));
            Assert.False(Directory.Exists(oldWriterFolder));
            using (var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\WelviFen.VssWriter$INSTC"))
                Assert.Equal("\"/opt/newwriter/VSSWriter/WelviFen.VssWriter.exe\" -instance:INSTC", key.GetValue("ImagePath"));
            Writer("uninstall", "INSTC");
        }
    }
}
