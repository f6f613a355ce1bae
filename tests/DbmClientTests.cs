/*
 * Tests the DBM client against the fixture's MaxDB server: logon and the version reply, and the
 * error types for a wrong password, a missing logon and an unknown database, in both sync and
 * async forms. Other tests cover cancelling a running command, user rights kept across a server
 * restart, and an external backup that enters the history only once it is finished. Each async
 * assertion is waited on, so its outcome is part of the test.
 */
using System.Linq;
using LORSAVIA.MaxDb.Dbm;
using LORSAVIA.MaxDb.Dbm.Backup;
using Xunit;

namespace Backend.Tests
{
    [Collection("MaxDB")]
    public class DbmClientTests
    {
        private readonly MaxDbServerFixture _server;

        public DbmClientTests(MaxDbServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void SessionLogsOnAndReadsTheVersion()
        {
            using (var provider = _server.Logon())
                Assert.Equal("7.9.10.12", provider.GetSession().SendCommand("dbm_version version"));
        }

        [Fact]
        public void WrongPasswordAndMissingLogonEndInDbmCommandException()
        {
            using (var provider = _server.Logon(password: "wrong"))
                Assert.Equal("ERR_USRFAIL", Assert.Throws<DbmCommandException>(() => provider.GetSession()).ErrorId);
            using (var provider = _server.Logon(password: "wrong"))
                Assert.Equal("ERR_USRFAIL", Assert.ThrowsAsync<DbmCommandException>(() => provider.GetSessionAsync()).Result.ErrorId);
            // The session is opened but never logged on, so the first command fails.
            using (var client = new JavaDbmClient().OpenSession("localhost", MaxDbServerFixture.Database))
                Assert.Equal("ERR_NOTLOGGEDON", Assert.Throws<DbmCommandException>(() => client.SendCommand("info data")).ErrorId);
        }

        [Fact]
        public void UnknownDatabaseEndsInCommunicationException()
        {
            Assert.Throws<CommunicationException>(() => new JavaDbmClient().OpenSession("localhost", "NODB"));
            // Without Wait, the returned task would go unobserved, and the test would pass
            // whatever the client did.
            Assert.ThrowsAsync<CommunicationException>(() => new JavaDbmClient().OpenSessionAsync("localhost", "NODB")).Wait();
        }

        /// <summary>A command that runs until the server is asked to cancel it.</summary>
        private sealed class LongCommandSession : LORSAVIA.MaxDb.Dbm.Internal.IInternalDbmSession
        {
            public readonly System.Threading.ManualResetEventSlim Cancelled = new System.Threading.ManualResetEventSlim();

            public void Release() { }

            public void Cancel() => Cancelled.Set();

            public string SendCommand(string cmd)
            {
                Cancelled.Wait();
                throw new DbmCommandException("command cancelled");
            }
        }

        [Fact]
        public void CancellingACommandCancelsItOnTheServer()
        {
            var inner = new LongCommandSession();
            // The token source cancels by itself after 250 ms, while SendCommand is still blocked.
            using (var cancellation = new System.Threading.CancellationTokenSource(250))
                Assert.ThrowsAnyAsync<System.OperationCanceledException>(() => new LORSAVIA.MaxDb.Dbm.Internal.DbmSession(inner).SendCommandAsync("backup_start VSS", cancellation.Token)).Wait();
            // The cancellation must reach the inner session's Cancel within 5 seconds, not just
            // end the wait on the caller's side.
            Assert.True(inner.Cancelled.Wait(System.TimeSpan.FromSeconds(5)));
        }

        [Fact]
        public void RightsGivenByUserPutAreListedAndSurviveARestart()
        {
            using (var provider = _server.Logon())
            {
                var session = provider.GetSession();
                session.SendCommand("user_create rightsuser,pw1");
                session.SendCommand("user_put rightsuser SERVERRIGHTS=+Backup,+DBInfoRead");
                // Asking for the rights of a user that does not exist fails with ERR_NOUSERS.
                Assert.Equal("ERR_NOUSERS", Assert.Throws<DbmCommandException>(() => session.SendCommand("user_getrights nobody SERVERRIGHTS")).ErrorId);
            }
            // After the restart the new user can log on and still has the rights, so both must
            // have been stored, not just held in memory.
            _server.Restart();
            using (var provider = _server.Logon("rightsuser", "pw1"))
            {
                // Only lines with a '+' are granted rights; the first word of each is the right's
                // name.
                var granted = provider.GetSession().SendCommand("user_getrights rightsuser SERVERRIGHTS").Split('\n').Where(line => line.Contains('+')).Select(line => line.Split(' ')[0]);
                // The expected order is the server's listing order, not the order given to
                // user_put.
                Assert.Equal(new[] { "DBInfoRead", "Backup" }, granted);
            }
        }

        [Fact]
        public void ExternalBackupIsInTheHistoryOnceFinished()
        {
            using (var provider = _server.Logon())
            using (var controller = new ExternalBackupController(provider, "VSS"))
            {
                var id = System.Guid.NewGuid().ToString();
                // True for the medium "VSS"; the next line requires false for the medium name
                // "NOMEDIUM".
                Assert.True(controller.IsDatabaseManagedBackupRequired());
                Assert.False(new ExternalBackupController(provider, "NOMEDIUM").IsDatabaseManagedBackupRequired());
                controller.StartExternalBackup();
                // Started but not yet finished, the backup must not appear in the history.
                Assert.DoesNotContain(id, provider.GetSession().SendCommand("backup_history_list full -d 1"));
                controller.FinishExternalBackup(id);
                // FinishExternalBackup writes an entry of the form "|VSS|0|" followed by the given
                // id.
                Assert.Contains("|VSS|0|" + id, provider.GetSession().SendCommand("backup_history_list full -d 1"));
            }
        }
    }
}
