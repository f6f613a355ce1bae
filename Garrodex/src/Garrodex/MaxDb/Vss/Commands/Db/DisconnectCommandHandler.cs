/*
 * Handles the disconnect command by tearing down a database's VSS writer setup. Unless RunMode is
 * set, it first stops and then uninstalls the writer service for that database. It then connects
 * through the DBM user manager and removes the vsswriter user, or returns quietly when the user
 * does not exist. Each step writes a label to standard output and a green OK to standard error.
 * The DBM connection is closed in a finally block whatever the outcome.
 */
using System.Security;
using System;
using System.Threading.Tasks;
using Garrodex.MaxDb.Dbm.Exceptions;

namespace Garrodex.MaxDb.Vss.Commands.Db
{
    class DisconnectCommandHandler : ConsoleCommandHandler<DisconnectCommand>
    {
        private readonly IWriterServiceManager _serviceManager;
        private readonly IWriterCredentialsManager _credentialsManager;
        private readonly IDbmUserManager _dbmUserManager;

        public DisconnectCommandHandler(IWriterServiceManager serviceManager, IDbmUserManager dbmUserManager, IWriterCredentialsManager credentialsManager)
        {
            _serviceManager = serviceManager;
            _dbmUserManager = dbmUserManager;
            _credentialsManager = credentialsManager;
        }

        public override async Task HandleAsync(DisconnectCommand command)
        {
            // When RunMode is true the service is left alone and only the database user is
            // removed. Stop runs before uninstall, and each helper returns early when it has
            // nothing to do.
            if (!command.RunMode)
            {
                EnsureServiceStopped(command.DatabaseName);
                EnsureServiceUninstalled(command.DatabaseName);
            }

            await DisconnectFromDatabase(command.DatabaseName, command.Username, command.Password).ConfigureAwait(false);
        }

        /// <summary>
        /// Saves and restores the foreground color so that only the word OK is green. It writes to
        /// standard error, so on a console it lands after the label that was written to standard
        /// output.
        /// </summary>
        private static void WriteOk()
        {
            var currentColor = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.Green;
            Console.Error.WriteLine("OK");
            Console.ForegroundColor = currentColor;
        }

        private void RemoveServiceCredentials(string databaseName)
        {
            Console.Write("removing credentials: ");
            _credentialsManager.RemoveCredentials(databaseName);
            WriteOk();
        }

        /// <summary>
        /// Connects, checks the vsswriter user, then removes it. The only outcome that counts as
        /// "nothing to do" is an ERR_NOUSERS reply to the rights query.
        /// </summary>
        internal async Task DisconnectFromDatabase(string databaseName, string username, SecureString password)
        {
            Console.Write("connecting to database: ");
            try
            {
                await _dbmUserManager.ConnectAsync(databaseName, username, password).ConfigureAwait(false);
                WriteOk();

                Console.Write("checking user vsswriter: ");
                try
                {
                    await _dbmUserManager.GetUserRightsAsync("vsswriter").ConfigureAwait(false);
                }
                catch (DbmException ex)
                {
                    // ERR_NOUSERS means vsswriter was not found, so removal is skipped. The
                    // finally block still disconnects. Any other DbmException propagates.
                    if (ex.ErrorId == "ERR_NOUSERS")
                    {
                        // ReSharper disable once LocalizableElement
                        Console.WriteLine("not found");
                        return; // user does not exist, nothing to do
                    }

                    throw;
                }

                WriteOk();
                Console.Write("removing user vsswriter: ");
                await _dbmUserManager.RemoveUserAsync("vsswriter").ConfigureAwait(false);
                WriteOk();
            }
            catch (CommunicationException ex)
            {
                // ReSharper disable once LocalizableElement
                Console.WriteLine(ex.Message);
                // The message is printed so that the console line started by the last label is
                // completed, and the exception is rethrown so the caller still sees the failure.
                throw;
            }
            finally
            {
                // This runs even when ConnectAsync itself threw, so Disconnect is called on a
                // manager that may never have connected.
                _dbmUserManager.Disconnect();
            }
        }

        /// <summary>
        /// It returns without output when the service is not installed, so the command can run
        /// again after an earlier uninstall.
        /// </summary>
        internal void EnsureServiceUninstalled(string databaseName)
        {

            if (!_serviceManager.IsServiceInstalled(databaseName))
            {
                return;
            }

            Console.Write("Uninstalling service: ");
            _serviceManager.UninstallService(databaseName);
            WriteOk();
        }

        private void EnsureServiceStopped(string databaseName)
        {
            // A service that is already stopped is skipped, and the "stopping service" label is
            // not printed for it.
            if (!_serviceManager.IsServiceRunning(databaseName))
            {
                return;
            }
Console.Write("stopping service: ");
            _serviceManager.StopService(databaseName);
            WriteOk();
        }
    }
}
