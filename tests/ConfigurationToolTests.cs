/*
 * Runs the configuration tool as a separate program, as a user would, and checks its exit code and
 * printed output against the MaxDB server from the shared fixture. Some tests also drive the VSS
 * requestor program and the writer service that the tool installs. The xUnit collection "MaxDB"
 * keeps these tests from running in parallel with the other classes that share the server. Fresh
 * database names from GUIDs keep one run's saved settings from satisfying another run's
 * assertions.
 */
using System;
using System.IO;
using System.ServiceProcess;
using Xunit;

namespace Backend.Tests
{
    /// <summary>The configuration tool and the writer service, started as a user starts them.</summary>
    [Collection("MaxDB")]
    public class ConfigurationToolTests
    {
        /// <summary>
        /// Program name passed to MaxDbServerFixture.Run for every call of the tool in this class.
        /// </summary>
        private const string Tool = "WelviFen.VSSWriter.Config";

        private readonly MaxDbServerFixture _server;

        public ConfigurationToolTests(MaxDbServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// Counts the entries containing "|VSS|0|" in the backup history list: splitting on the
        /// marker gives one more part than there are matches. For example, two matching entries
        /// give three parts, so the count is 2.
        /// </summary>
        private int FinishedExternalBackups()
        {
            using (var provider = _server.Logon())
                return provider.GetSession().SendCommand("backup_history_list full -d 1").Split("|VSS|0|").Length - 1;
        }

        [Fact]
        public void WrongInputEndsWithExitCodeMinusOne()
        {
            var (output, exitCode) = MaxDbServerFixture.Run(Tool);
            // The tool's -1 is seen here as 255, because the process exit status keeps only its
            // low byte.
            Assert.Equal(255, exitCode);
            // The usage text lists every command the tool accepts.
            Assert.Contains("read connect disconnect getkey instlicense enableconfigset autorecovery setdbinst", output);
            Assert.Equal(255, MaxDbServerFixture.Run(Tool, "nosuchcommand").ExitCode);
            Assert.Contains("Missing database name", MaxDbServerFixture.Run(Tool, "read").Output);
            // The same command with the set name "Veeam" succeeds in the next test, so this
            // failure comes from the set name "Other".
            Assert.Equal(255, MaxDbServerFixture.Run(Tool, "enableconfigset", "-d", "X", "-s", "Other").ExitCode);
        }

        [Fact]
        public void EnableConfigSetThenReadPrintsTheSettings()
        {
            // A "N"-format GUID is 32 hex digits, so the name is "CFG" followed by 8 of them.
            var database = "CFG" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Assert.Equal(0, MaxDbServerFixture.Run(Tool, "enableconfigset", "-d", database, "-s", "Veeam").ExitCode);
            var output = MaxDbServerFixture.Run(Tool, "read", "-d", database).Output;
            Assert.Contains("Media Name:\t\tVeeam", output);
            // The expected text includes the tool's tab characters exactly as written.
            Assert.Contains("Truncate on Complete:\tSnapshot", output);
        }

        [Fact]
        public void GetKeyPrintsTheKeyOfThisMachine()
        {
            var (output, exitCode) = MaxDbServerFixture.Run(Tool, "getkey", "-d", MaxDbServerFixture.Database);
            Assert.Equal(0, exitCode);
            // The key is 40 lowercase hex digits.
            Assert.Matches("Instance Key: [0-9a-f]{40}", output);
            // A second run must print exactly the same text, so the key may not change between
            // calls on the same machine.
            Assert.Equal(output, MaxDbServerFixture.Run(Tool, "getkey", "-d", MaxDbServerFixture.Database).Output);
        }

        [Fact]
        public void SetDbInstListsAndSetsTheInstallationsOfTheRegistry()
        {
            // the installation's folder is its key name, read with Windows separators: here a file name in the tool's folder
            using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\SAP\SAP DBTech\Installations\INSTSETDB"))
                key.SetValue("Name", "CL_SETDB");
            File.WriteAllText(Path.Combine(AppContext.BaseDirectory, @"INSTSETDB\runtime\jar\sapdbc.jar"), "");
            var database = "SETDB" + Guid.NewGuid().ToString("N").Substring(0, 8);

            var list = MaxDbServerFixture.Run(Tool, "setdbinst", "-d", database);
            Assert.Contains("-  CL_SETDB", list.Output);
            Assert.Equal(255, list.ExitCode); // the input ends with no installation chosen
            var (output, exitCode) = MaxDbServerFixture.Run(Tool, "setdbinst", "-d", database, "-i", "CL_SETDB");
            // Passing the output as the assertion message shows the tool's own report when it
            // fails.
            Assert.True(exitCode == 0, output);
            Assert.Equal(0, MaxDbServerFixture.Run(Tool, "read", "-d", database).ExitCode);
            // An installation name that is not under the registry key created above is refused.
            Assert.Equal(255, MaxDbServerFixture.Run(Tool, "setdbinst", "-d", database, "-i", "CL_OTHER").ExitCode);
        }

        [Fact]
        public void AutoRecoveryHasTheWriterServiceRecoverFromTheSnapshotBackup()
        {
            // OFFDB's administrator password holds a comma
            Assert.Equal(0, MaxDbServerFixture.Run(Tool, "connect", "-d", "OFFDB", "-u", "DBADMIN,sec,ret").ExitCode);
            // A full backup through the requestor comes first, so that autorecovery has a snapshot
            // backup to recover from.
            Assert.Equal(0, MaxDbServerFixture.Run("VssRequestor", "backup", "MaxDB VSS Instance Writer OFFDB", "full", "--component", "SDB_CopyBackupSettings").ExitCode);
            var metadata = Path.GetTempFileName();
            // Volume 3 lies in a folder whose name has a space, and it is the volume the "info
            // data" check below looks for.
            File.WriteAllText(metadata, "{\"DatabaseName\":\"OFFDB\",\"Options\":{\"MediaName\":\"VSS\",\"SnapshotBackup\":true},\"Volumes\":[" +
                "{\"Number\":1,\"Size\":128000,\"Type\":\"F\",\"Path\":\"/tmp/maxdb/OFFDB/data/DISKD0001\"},{\"Number\":3,\"Size\":128000,\"Type\":\"F\",\"Path\":\"/tmp/maxdb/OFFDB/data 2/DISKD0003\"}]}");

            var (output, exitCode) = MaxDbServerFixture.Run(Tool, "autorecovery", "-d", "OFFDB", "-u", "DBADMIN,sec,ret", "-m", metadata);
            Assert.True(exitCode == 0, output);
            // A successful autorecovery removes the metadata file it was given.
            Assert.False(File.Exists(metadata));
            // The tool's "-u" value is user name then password, so "DBADMIN,sec,ret" logs on as
            // DBADMIN with the password "sec,ret", the same as this direct logon.
            var session = new LORSAVIA.MaxDb.Dbm.AuthenticatedDbmSessionManager("localhost", "OFFDB", "DBADMIN", MaxDbServerFixture.Secure("sec,ret")).GetSession();
            Assert.Contains("|RESTORE|", session.SendCommand("backup_history_list full -d 1"));
            // a backed-up volume number the database lacks is set up, a path with a space whole
            Assert.Contains("/tmp/maxdb/OFFDB/data 2/DISKD0003", session.SendCommand("info data"));
            // The metadata file is gone by now, and the database named is the fixture's, not
            // OFFDB, so this call must fail.
            Assert.Equal(255, MaxDbServerFixture.Run(Tool, "autorecovery", "-d", MaxDbServerFixture.Database, "-u", "DBADMIN,secret", "-m", metadata).ExitCode);
            // Cleanup only: the exit code is not checked.
            MaxDbServerFixture.Run(Tool, "disconnect", "-d", "OFFDB", "-u", "DBADMIN,sec,ret");
        }

        [Fact]
        public void InstLicenseRefusesAnUnsignedFile()
        {
            var file = Path.GetTempFileName();
            // A license document with no signature at all.
            File.WriteAllText(file, "<License><Edition>Enterprise</Edition></License>");
            var (output, exitCode) = MaxDbServerFixture.Run(Tool, "instlicense", "-d", MaxDbServerFixture.Database, "-f", file);
            Assert.Equal(255, exitCode);
            // The tool must not print a success message even as part of other output.
            Assert.DoesNotContain("succeeded", output);
        }

        [Fact]
        public void ConnectStartsTheWriterThatBacksUpAndRestoresAndDisconnectRemovesIt()
        {
            var connect = MaxDbServerFixture.Run(Tool, "connect", "-d", MaxDbServerFixture.Database, "-u", "DBADMIN,secret");
            Assert.True(connect.ExitCode == 0, connect.Output);
            // Connect installs and starts a service named "WelviFen.VssWriter$" followed by the
            // database name.
            using (var service = new ServiceController("WelviFen.VssWriter$" + MaxDbServerFixture.Database))
                Assert.Equal(ServiceControllerStatus.Running, service.Status);

            // Taken before the backup so that the check below can require exactly one new finished
            // external backup.
            var before = FinishedExternalBackups();
            var saved = Path.GetTempFileName();
            // "--save" writes the backup document that the restore call below reads.
            var (output, exitCode) = MaxDbServerFixture.Run("VssRequestor", "backup", "MaxDB VSS Instance Writer " + MaxDbServerFixture.Database, "full", "--components", "--component", "SDB_CopyBackupSettings", "--save", saved);
            Assert.Equal(0, exitCode);
            Assert.Contains("name=\"DB_MAXDB1\"", output);
            Assert.Contains("filespec=\"DISKD0002\"", output);
            Assert.Contains("BackupComplete: succeeded", output);
            Assert.Equal(before + 1, FinishedExternalBackups());
            Assert.Contains("PostRestore: succeeded", MaxDbServerFixture.Run("VssRequestor", "restore", "MaxDB VSS Instance Writer " + MaxDbServerFixture.Database, saved).Output);
            using (var provider = _server.Logon())
                Assert.Contains("|RESTORE|", provider.GetSession().SendCommand("backup_history_list full -d 1"));

            // Connect stores its credentials in this file under the database's data path;
            // disconnect must remove it again.
            var credentials = Path.Combine(new LORSAVIA.MaxDb.Vss.FileSystemService().GetDataPath(MaxDbServerFixture.Database), "LiveViewSettings.Sec.xml");
            Assert.True(File.Exists(credentials));
            Assert.Equal(0, MaxDbServerFixture.Run(Tool, "disconnect", "-d", MaxDbServerFixture.Database, "-u", "DBADMIN,secret").ExitCode);
            // After disconnect the service is uninstalled, so reading its status throws, as for a
            // service that is not found.
            Assert.Throws<InvalidOperationException>(() => new ServiceController("WelviFen.VssWriter$" + MaxDbServerFixture.Database).Status);
            Assert.False(File.Exists(credentials));
        }
    }
}
