/*
 * Undoes a connect for one database. The service is stopped before it is uninstalled, and its
 * credentials are removed after that. The database user step opens its own DBM session, which is
 * closed in finally on every path.
 */
namespace LORSAVIA.MaxDb.Vss.Commands.Db
{
    using System;
    using System.Security;
    using Dbm;

    /// <summary>
    /// Stops and uninstalls the writer service and removes its stored credentials unless run mode
    /// is set, then removes the vsswriter database user.
    /// </summary>
    internal class DisconnectCommandHandler : ConsoleCommandHandler<DisconnectCommand>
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

        public override void Handle(DisconnectCommand command)
        {
            if (!command.RunMode)
            {
                EnsureServiceStopped(command.DatabaseName);
                EnsureServiceUninstalled(command.DatabaseName);
                RemoveServiceCredentials(command.DatabaseName);
            }
            // The user is removed even in run mode, and only after the service steps, so a failure
            // here leaves the service already uninstalled.
            DisconnectFromDatabase(command.DatabaseName, command.Username, command.Password);
        }

        /// <summary>
        /// OK goes to standard error in green, ending the label line written to standard output.
        /// </summary>
        static void WriteOk()
        {
            var color = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.Green;
            Console.Error.WriteLine("OK");
            Console.ForegroundColor = color;
        }

        void RemoveServiceCredentials(string databaseName)
        {
            Console.Write("removing credentials: ");
            _credentialsManager.RemoveCredentials(databaseName);
            WriteOk();
        }

        /// <summary>
        /// A missing vsswriter user counts as done: ERR_NOUSERS prints "not found" and returns, and
        /// finally still disconnects. Any other DBM error is rethrown.
        /// </summary>
        internal void DisconnectFromDatabase(string databaseName, string username, SecureString password)
        {
            Console.Write("connecting to database: ");
            try
            {
                _dbmUserManager.Connect(databaseName, username, password);
                WriteOk();

                Console.Write("checking user vsswriter: ");
                try
                {
                    // The returned rights are ignored; the call only confirms that the user exists
                    // before RemoveUser.
                    _dbmUserManager.GetUserRights("vsswriter");
                }
                catch (DbmCommandException ex)
                {
                    if (ex.ErrorId == "ERR_NOUSERS")
                    {
                        Console.WriteLine("not found");
                        return;
                    }
                    throw;
                }
                WriteOk();

                Console.Write("removing user vsswriter: ");
                _dbmUserManager.RemoveUser("vsswriter");
                WriteOk();
            }
            catch (CommunicationException e)
            {
                // Communication failures print their message and then propagate.
                Console.WriteLine(e.Message);
                throw;
            }
            finally
            {
                _dbmUserManager.Disconnect();
            }
        }

        /// <summary>
        /// The stop and uninstall steps do nothing and print nothing when the service is already
        /// stopped or absent, so a repeated disconnect skips them.
        /// </summary>
        internal void EnsureServiceUninstalled(string databaseName)
        {
            if (!_serviceManager.IsServiceInstalled(databaseName)) return;
            Console.Write("Uninstalling service: ");
            _serviceManager.UninstallService(databaseName);
            WriteOk();
        }

        private void EnsureServiceStopped(string databaseName)
        {
            if (!_serviceManager.IsServiceRunning(databaseName)) return;
            Console.Write("stopping service: ");
            _serviceManager.StopService(databaseName);
            WriteOk();
        }
    }
}
