/*
 * Connects a MaxDB database to the writer service in a fixed order. First the vsswriter password
 * is settled, given or generated. Then, inside the service manager's Synchronize for the database,
 * it logs in through the DBM user manager, makes sure user vsswriter exists with the required
 * rights and, unless in run mode, installs and starts the service. Stored credentials are then
 * removed and the handler polls until the service has made a key available, and only after that
 * saves the vsswriter credentials in a second synchronized step. Last, if a writer configuration
 * exists, it reads the log backup media list, asks for a media name and stores it in the
 * configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using Garrodex.MaxDb.Dbm;
using Garrodex.MaxDb.Dbm.Exceptions;
using Garrodex.MaxDb.Vss.Configuration;
using Garrodex.MaxDb.Vss.Session;

namespace Garrodex.MaxDb.Vss.Commands.Db
{
    internal class ConnectCommandHandler : ConsoleCommandHandler<ConnectCommand>
    {
        private readonly IWriterServiceManager _serviceManager;
        private readonly IWriterCredentialsManager _credentialsManager;
        private readonly IDbmUserManager _dbmUserManager;
        private readonly IDbAdminClientFactory _clientFactory;

        private readonly IWriterConfigurationServiceFactory _configurationServiceFactory;

        public ConnectCommandHandler(IWriterServiceManager serviceManager,IDbmUserManager dbmUserManager,
            IWriterCredentialsManager credentialsManager,
            IDbAdminClientFactory clientFactory, IWriterConfigurationServiceFactory configurationServiceFactory)
        {
            _serviceManager = serviceManager;
            _dbmUserManager = dbmUserManager;
            _credentialsManager = credentialsManager;
            _clientFactory = clientFactory;
            _configurationServiceFactory = configurationServiceFactory;
        }

        public override async Task HandleAsync(ConnectCommand command)
        {
            // Null unless ParseArguments got a non-blank -p value; replaced below when generation
            // is requested.
            var writerUserPassword = command.WriterUserPassword;

            // generate password if required
            if (command.WriterUserPasswordGenerate)
            {
                writerUserPassword = new SecureString();
                // The generated password is copied character by character into a fresh
                // SecureString and made read-only, the same form a -p value gets in
                // ConnectCommand.
                var pwd = _dbmUserManager.GenerateMaxdbPassword();
                foreach (var c in pwd)
                {
                    writerUserPassword.AppendChar(c);
                }
                writerUserPassword.MakeReadOnly();
            }
            else
            {
                if (writerUserPassword == null) throw new InvalidOperationException("Invalid command data. Writer user password is null.");
            }

            // The async connect is blocked on with GetAwaiter().GetResult() so that the database
            // work and the service install and start all finish inside this synchronized callback.
            _serviceManager.Synchronize(command.DatabaseName, () =>
                {
                    ConnectToDatabaseAsync(command.DatabaseName, command.Username, command.Password, writerUserPassword).GetAwaiter().GetResult();

                    // Run mode skips both service steps; the key wait below still runs, so it
                    // needs a service that is already up.
                    if (!command.RunMode)
                    {
                        //install and start service
                        EnsureServiceInstalled(command.DatabaseName);
                        EnsureServiceStarted(command.DatabaseName);
                    }
                }
            );

            // Runs between the two synchronized blocks; it removes stored credentials and can
            // throw TimeoutException, in which case no credentials are saved.
            ExchangeServiceCertificate(command.DatabaseName);


            _serviceManager.Synchronize(command.DatabaseName, () =>
            {
                    //save vssWriter user credentials
                    SaveServiceCredentials(command.DatabaseName, writerUserPassword);
                }
            );

            // A null configuration service skips the whole log media step, so nothing is prompted
            // or written to the configuration.
            var configService = _configurationServiceFactory.GetConfigurationService(command.DatabaseName);
            
            if (configService != null)
            {
                    using (var commandClient =
                        await _clientFactory.CreateDbConnectionAsync(
                            command.DatabaseName, command.Username, command.Password))
                    {
                        Console.Write("reading log backup media list: ");

                        // The reply carries the parameter name as well as its value; every
                        // occurrence of the name is removed and the rest trimmed, so
                        // "RunDirectoryPath   X" becomes "X".
                        var runDirectory = await commandClient.SendCommandAsync("param_directget RunDirectoryPath")
                            .ConfigureAwait(false);

                        runDirectory = runDirectory.Replace("RunDirectoryPath", "").Trim();

                        var result = await commandClient.SendCommandAsync("medium_getall");

                        // The run directory is passed along so ParseMediaList can work out each
                        // medium's FilePath; the result is materialized once because it is
                        // searched several times below.
                        var backupMedia =
                            DbParsing.ParseMediaList(result, runDirectory).ToArray();

                        WriteOk();

                        // An empty media list stores an empty media name without prompting.
                        if (backupMedia.Length != 0)
                        {
                            // Default choice order: the media name already in the configuration,
                            // else the first medium flagged Autolog, else the first medium.
                            // Example: configuration blank, media A and B with only B autolog,
                            // default B.
                            var autoLog = backupMedia.FirstOrDefault(x => x.Autolog);
                            var defaultMedia = configService.Settings.LogSettings.MediaName;

                            if (string.IsNullOrWhiteSpace(defaultMedia) && autoLog != null)
                            {
                                defaultMedia = autoLog.Media;
                            }

                            if (string.IsNullOrWhiteSpace(defaultMedia))
                            {
                                defaultMedia = backupMedia.FirstOrDefault()?.Media;
                            }

                            //verify given logMediaName
                            if (!string.IsNullOrWhiteSpace(command.LogMediaName) &&
                                backupMedia.All(x => x.Media != command.LogMediaName))
                                command.LogMediaName = null;


                            // Repeats until the name matches a listed medium or the input is
                            // blank; VerifyMediaName returns "" for an unknown name, which keeps
                            // the loop going, while blank input breaks out and leaves the name
                            // blank.
                            while (string.IsNullOrWhiteSpace(command.LogMediaName))
                            {
                                if (!string.IsNullOrWhiteSpace(defaultMedia))
                                    command.LogMediaName = ConsoleHelper.ReadInputWithDefault(defaultMedia,
                                        "Enter log media name (optional): ");
                                else
                                {
                                    // Without a default the answer is read raw; a null from
                                    // ReadLine at end of input counts as blank and ends the loop
                                    // with a null name.
                                    Console.Write("Enter log media name (optional): ");
                                    command.LogMediaName = Console.ReadLine();
                                }

                                if (string.IsNullOrWhiteSpace(command.LogMediaName))
                                    break;

                                command.LogMediaName = VerifyMediaName(command.LogMediaName, backupMedia);
                            }
                        }
                        else
                        {
                            // Empty rather than null, so the prompt line and the saved setting
                            // both show an empty name.
                            command.LogMediaName = "";
                        }

                        Console.Write("set log backup media to '" + command.LogMediaName + "': ");

                        // Writes through a new settings provider over the configuration; the
                        // default above was read from configService.Settings, not from this
                        // provider.
                        var configWriter = new WriterSettingsProviderByConfiguration(configService.GetConfiguration());
                        configWriter.GetSettings().LogSettings.MediaName = command.LogMediaName;
                        configWriter.SaveSettings();

                        WriteOk();

                    }
            }
        }

        /// <summary>
        /// Prints OK in green on standard error and restores the previous color, while the step
        /// prompts themselves go to standard output.
        /// </summary>
        private static void WriteOk()
        {
            var org = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.Green;
            Console.Error.WriteLine("OK");
            Console.ForegroundColor = org;
        }

        /// <summary>
        /// Stores the password under the fixed user name vsswriter for this database; called only
        /// after the service key became available.
        /// </summary>
        private void SaveServiceCredentials(string databaseName, SecureString writerUserPassword)
        {

            Console.Write("updating credentials: ");

            // save credentials of vsswriter user
            _credentialsManager.SaveCredentials(databaseName, "vsswriter", writerUserPassword);

            WriteOk();
        }

        /// <summary>
        /// Removes the stored credentials for the database, then waits for the credentials manager
        /// to report a key again, giving up after one minute.
        /// </summary>
        private void ExchangeServiceCertificate(string databaseName)
        {
            _credentialsManager.RemoveCredentials(databaseName);

            Console.Write("waiting for service: ");

            //wait for service; the polling stops once the wait has timed out
            var stopPolling = new System.Threading.CancellationTokenSource();
            // Task.Wait with a one-minute TimeSpan returns false on timeout; with the one-second
            // delay before each check that allows about 60 checks.
            if (!System.Threading.Tasks.Task.Run(() =>
                {
                    do
                    {
                        // The delay comes before each check, so even a key that is already there
                        // costs at least one second.
                        System.Threading.Tasks.Task.Delay(1000).Wait();
                    } while (!stopPolling.IsCancellationRequested && !_credentialsManager.IsKeyAvailable(databaseName));

                }).Wait(new TimeSpan(0, 1, 0)))
            {
                // Cancel only sets the flag; the polling task stops at its next loop condition,
                // after its current delay, and the TimeoutException is thrown without waiting for
                // it.
                stopPolling.Cancel();
                throw new TimeoutException("no response from service");
            }

            WriteOk();
        }

        /// <summary>
        /// Opens a DBM session, checks the database version, ensures user vsswriter exists and
        /// grants any missing rights; the session is always disconnected in finally, whether the
        /// steps succeed or throw.
        /// </summary>
        internal async Task ConnectToDatabaseAsync(string databaseName, string username, SecureString password,
            SecureString writerUserPassword)
        {
            Console.Write("connecting to database: ");

            try
            {
                await _dbmUserManager.ConnectAsync(databaseName, username, password).ConfigureAwait(false);

                WriteOk();

                Console.Write("checking database version: ");
                await _dbmUserManager.CheckDatabaseVersionAsync().ConfigureAwait(false);
                WriteOk();

                Console.Write("checking user vsswriter: ");
               
                IEnumerable<string> userRights;
                // Only a DbmException with ErrorId ERR_NOUSERS means the user is missing; that
                // path creates it with the writer password and reads the rights again, and any
                // other DbmException is rethrown.
                try
                {
                    userRights = await _dbmUserManager.GetUserRightsAsync("vsswriter").ConfigureAwait(false);
                }
                catch (DbmException dbmException)
                {
                    // vssWriter user does not exist.
                    if (dbmException.ErrorId == "ERR_NOUSERS")
                    {
                        Console.WriteLine("not found");
                        Console.Write("creating user vsswriter: ");
                        
                        await _dbmUserManager.CreateUserAsync("vsswriter", writerUserPassword).ConfigureAwait(false);
                        WriteOk();

                        Console.Write("checking user vsswriter: ");
                        userRights = await _dbmUserManager.GetUserRightsAsync("vsswriter").ConfigureAwait(false);
                    }
                    else
                        throw;
                }

                WriteOk();

                // Reuses the sequence if it is already an array, else copies it once so the seven
                // Contains checks below do not enumerate it again.
                var userRightsArray = userRights as string[] ?? userRights.ToArray();
                // Collects only the required rights the user lacks. Example: a user holding Backup
                // and Recovery gets the other five added.
                var updateRights = new List<string>();
                if (!userRightsArray.Contains("Backup")) updateRights.Add("Backup");
                if (!userRightsArray.Contains("ParamFull")) updateRights.Add("ParamFull");
                if (!userRightsArray.Contains("DBInfoRead")) updateRights.Add("DBInfoRead");
                if (!userRightsArray.Contains("DBStop")) updateRights.Add("DBStop");
                if (!userRightsArray.Contains("Recovery")) updateRights.Add("Recovery");
                if (!userRightsArray.Contains("EvtDispMgm")) updateRights.Add("EvtDispMgm");
                if (!userRightsArray.Contains("AccessUtility")) updateRights.Add("AccessUtility");
              


                Console.Write("updating user vsswriter: ");
                // Called on every run with the writer password, even when updateRights is empty
                // because all seven rights are present.
                await _dbmUserManager.UpdateUserAsync("vsswriter", writerUserPassword, updateRights).ConfigureAwait(false);
                WriteOk();

            }
            catch (CommunicationException e)
            {
                // The message appears after the pending step prompt on the same line, and the
                // exception still propagates to the caller.
                Console.WriteLine(e.Message);
                throw;
            }
            finally
            {
                _dbmUserManager.Disconnect();
            }
        }

        /// <summary>
        /// Does nothing and prints nothing when the service for this database is already installed.
        /// </summary>
        internal void EnsureServiceInstalled(string databaseName)
        {
            if (_serviceManager.IsServiceInstalled(databaseName))
                return;

            Console.Write("Installing service: ");
            _serviceManager.InstallService(databaseName);
            WriteOk();
        }

        /// <summary>
        /// Does nothing and prints nothing when the service is already running.
        /// </summary>
        private void EnsureServiceStarted(string databaseName)
        {

            if (_serviceManager.IsServiceRunning(databaseName))
                return;

            Console.Write("starting service: ");
            _serviceManager.StartService(databaseName);
            WriteOk();
        }

        /// <summary>
        /// Accepts only an exact, case-sensitive match on Media; otherwise prints the error and the
        /// media table and returns "" so the caller asks again.
        /// </summary>
        private string VerifyMediaName(string name, FileLogInfo[] mediaList)
        {
            if (mediaList.Any(x => x.Media == name))
                return name;
            

            var org = Console.ForegroundColor;
            try
            {
                // The color is restored in finally, so a failed write does not leave the console
                // red.
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("Invalid media name '" + name + "'");
            }
            finally
            {
                Console.ForegroundColor = org;
            }

            Console.WriteLine("\nLOG backup media list:");
            Console.WriteLine("\tName\tPath                                          ");
            Console.WriteLine("\t----------------------------------------------------------------");
            foreach (var mediaInfo in mediaList)
            {
                Console.WriteLine("\t" + mediaInfo.Media + "\t" + mediaInfo.FilePath);
            }

            Console.WriteLine();

            return "";
        }
    }
}
