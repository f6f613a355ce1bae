/*
 * Connects the writer to one MaxDB database. It settles the vsswriter password and makes sure that
 * database user exists with seven DBM rights. Unless run mode is set, it also installs and starts
 * the writer service. It then removes the stored credentials, waits for the service and saves new
 * credentials. The database and service steps run inside one Synchronize call for the database,
 * the wait runs outside it, and saving the credentials runs in a second Synchronize call.
 */
namespace LORSAVIA.MaxDb.Vss.Commands.Db
{
    using System;
    using System.Linq;
    using System.Security;
    using System.Threading.Tasks;
    using Dbm;

    internal class ConnectCommandHandler : ConsoleCommandHandler<ConnectCommand>
    {
        private readonly IWriterServiceManager _serviceManager;
        private readonly IWriterCredentialsManager _credentialsManager;
        private readonly IDbmUserManager _dbmUserManager;

        public ConnectCommandHandler(IWriterServiceManager serviceManager, IDbmUserManager dbmUserManager, IWriterCredentialsManager credentialsManager)
        {
            _serviceManager = serviceManager;
            _dbmUserManager = dbmUserManager;
            _credentialsManager = credentialsManager;
        }

        public override void Handle(ConnectCommand command)
        {
            var writerUserPassword = command.WriterUserPassword;
            // A generated password comes from GenerateMaxdbPassword and is copied into a read-only
            // SecureString; otherwise parsing or WriterPasswordInputDecorator must already have
            // set it.
            if (command.WriterUserPasswordGenerate)
            {
                writerUserPassword = new SecureString();
                var writerPassword = _dbmUserManager.GenerateMaxdbPassword();
                foreach (var chr in writerPassword)
                {
                    writerUserPassword.AppendChar(chr);
                }
                writerUserPassword.MakeReadOnly();
            }
            else if (writerUserPassword == null)
            {
                throw new InvalidOperationException("Invalid command data. Writer user password is null.");
            }

            // Run mode skips only installing and starting the service; the database user is still
            // created or updated.
            _serviceManager.Synchronize(command.DatabaseName, () =>
            {
                ConnectToDatabase(command.DatabaseName, command.Username, command.Password, writerUserPassword);
                if (!command.RunMode)
                {
                    EnsureServiceInstalled(command.DatabaseName);
                    EnsureServiceStarted(command.DatabaseName);
                }
            });

            ExchangeServiceCertificate(command.DatabaseName);

            // Credentials are saved only after the service wait succeeds, so a TimeoutException
            // leaves the user updated but no credentials stored.
            _serviceManager.Synchronize(command.DatabaseName, () => { SaveServiceCredentials(command.DatabaseName, writerUserPassword); });
        }

        /// <summary>
        /// OK goes to standard error while labels go to standard output with Write, so on one
        /// console OK ends the label's line.
        /// </summary>
        static void WriteOk()
        {
            var color = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.Green;
            Console.Error.WriteLine("OK");
            Console.ForegroundColor = color;
        }

        void SaveServiceCredentials(string databaseName, SecureString writerUserPassword)
        {
            Console.Write("updating credentials: ");
            _credentialsManager.SaveCredentials(databaseName, "vsswriter", writerUserPassword);
            WriteOk();
        }

        /// <summary>
        /// The first IsKeyAvailable check follows the first one-second delay, so this step takes at
        /// least a second even when the key is already there.
        /// </summary>
        private void ExchangeServiceCertificate(string databaseName)
        {
            _credentialsManager.RemoveCredentials(databaseName);
            Console.Write("waiting for service: ");
            // Polls once a second. After one minute it gives up with TimeoutException and the
            // polling stops.
            var stopPolling = new System.Threading.CancellationTokenSource();
            if (!Task.Run(() =>
            {
                do
                {
                    Task.Delay(1000).Wait();
                } while (!stopPolling.IsCancellationRequested && !_credentialsManager.IsKeyAvailable(databaseName));
            }).Wait(TimeSpan.FromMinutes(1)))
            {
                // Cancelling lets the background loop, which is still running, end at its next
                // check.
                stopPolling.Cancel();
                throw new TimeoutException("no response from service");
            }
            WriteOk();
        }

        /// <summary>
        /// Connects, checks the version, reads the rights of vsswriter, creates the user if it is
        /// missing and then updates it. The DBM session is closed in finally on every path,
        /// including when Connect throws.
        /// </summary>
        internal void ConnectToDatabase(string databaseName, string username, SecureString password, SecureString writerUserPassword)
        {
            Console.Write("connecting to database: ");
            try
            {
                _dbmUserManager.Connect(databaseName, username, password);
                WriteOk();

                Console.Write("checking database version: ");
                _dbmUserManager.CheckDatabaseVersion();
                WriteOk();

                Console.Write("checking user vsswriter: ");
                System.Collections.Generic.IEnumerable<string> userRights;
                try
                {
                    userRights = _dbmUserManager.GetUserRights("vsswriter");
                }
                catch (DbmCommandException ex)
                {
                    // ERR_NOUSERS means there is no such user, so it is created with the writer
                    // password and its rights are read again. Any other DBM error, or a failure of
                    // that second read, propagates.
                    if (ex.ErrorId == "ERR_NOUSERS")
                    {
                        Console.WriteLine("not found");
                        Console.Write("creating user vsswriter: ");
                        _dbmUserManager.CreateUser("vsswriter", writerUserPassword);
                        WriteOk();

                        Console.Write("checking user vsswriter: ");
                        userRights = _dbmUserManager.GetUserRights("vsswriter");
                    }
                    else
                    {
                        throw;
                    }
                }
                WriteOk();

                // The result is materialized once, so the seven Contains checks below don't
                // enumerate it repeatedly.
                var rights = userRights as string[] ?? userRights.ToArray();
                // Collects only the rights the user does not yet hold. For a user holding Backup
                // and DBStop, the list gets ParamFull, DBInfoRead, Recovery, EvtDispMgm and
                // AccessUtility.
                var missingRights = new System.Collections.Generic.List<string>();
                if (!rights.Contains("Backup"))
                {
                    missingRights.Add("Backup");
                }
                if (!rights.Contains("ParamFull"))
                {
                    missingRights.Add("ParamFull");
                }
                if (!rights.Contains("DBInfoRead"))
                {
                    missingRights.Add("DBInfoRead");
                }
                if (!rights.Contains("DBStop"))
                {
                    missingRights.Add("DBStop");
                }
                if (!rights.Contains("Recovery"))
                {
                    missingRights.Add("Recovery");
                }
                if (!rights.Contains("EvtDispMgm"))
                {
                    missingRights.Add("EvtDispMgm");
                }
                if (!rights.Contains("AccessUtility"))
                {
                    missingRights.Add("AccessUtility");
                }

                Console.Write("updating user vsswriter: ");
                // Called even when no right is missing, so writerUserPassword reaches UpdateUser
                // on every connect.
                _dbmUserManager.UpdateUser("vsswriter", writerUserPassword, missingRights);
                WriteOk();
            }
            catch (CommunicationException e)
            {
                // Communication failures print their message before being rethrown; other
                // exceptions propagate without output.
                Console.WriteLine(e.Message);
                throw;
            }
            finally
            {
                _dbmUserManager.Disconnect();
            }
        }

        /// <summary>
        /// The install and start steps do nothing and print nothing when the service is already
        /// installed or running.
        /// </summary>
        internal void EnsureServiceInstalled(string databaseName)
        {
            if (_serviceManager.IsServiceInstalled(databaseName)) return;
            Console.Write("Installing service: ");
            _serviceManager.InstallService(databaseName);
            WriteOk();
        }

        private void EnsureServiceStarted(string databaseName)
        {
            if (_serviceManager.IsServiceRunning(databaseName)) return;
            Console.Write("starting service: ");
            _serviceManager.StartService(databaseName);
            WriteOk();
        }
    }
}
