/*
 * Connects the VSS writer to a MaxDB database and brings its service and settings into a working
 * state. Under the service manager's Synchronize, it signs in with the dba credentials and makes
 * sure user vsswriter exists with the needed rights. Unless in run mode, it also installs and
 * starts the service. It then waits for the service to provide a key and saves the vsswriter
 * credentials under Synchronize again. Finally, if the database has a writer configuration, it
 * reads the log backup media list and stores the chosen log media name. The same writer password,
 * given or generated, is used for the database user and for the saved credentials.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using Welvifen.VssClient;

namespace Sellalor.MaxDb.Vss.Commands.Db
{
    internal class ConnectCommandHandler : ConsoleCommandHandler<ConnectCommand>
    {
        private readonly IWriterServiceManager _serviceManager;
        private readonly IWriterCredentialsManager _credentialsManager;
        private readonly IDbmUserManager _dbmUserManager;
        private readonly IDbAdminClientFactory _clientFactory;
        private readonly IWriterConfigurationServiceFactory _configurationServiceFactory;

        public ConnectCommandHandler(
            IWriterServiceManager serviceManager,
            IDbmUserManager dbmUserManager,
            IWriterCredentialsManager credentialsManager,
            IDbAdminClientFactory clientFactory,
            IWriterConfigurationServiceFactory configurationServiceFactory)
        {
            _serviceManager = serviceManager;
            _dbmUserManager = dbmUserManager;
            _credentialsManager = credentialsManager;
            _clientFactory = clientFactory;
            _configurationServiceFactory = configurationServiceFactory;
        }

        public override async Task HandleAsync(ConnectCommand command)
        {
            var writerUserPassword = command.WriterUserPassword;
            // A generated password is copied char by char into a read-only SecureString, so the
            // identical value reaches both the database user and the stored credentials.
            if (command.WriterUserPasswordGenerate)
            {
                writerUserPassword = new SecureString();
                var passwordChars = _dbmUserManager.GenerateMaxdbPassword();
                foreach (var passwordChar in passwordChars)
                {
                    writerUserPassword.AppendChar(passwordChar);
                }

                writerUserPassword.MakeReadOnly();
            }
            else
            {
                // Without generation, the password must come with the command.
                if (writerUserPassword == null)
                {
                    throw new InvalidOperationException("Invalid command data. Writer user password is null.");
                }
            }

            // Synchronize takes a plain Action, so the async connect is waited on here.
            // GetAwaiter().GetResult() rethrows the original exception rather than an
            // AggregateException.
            _serviceManager.Synchronize(command.DatabaseName, () =>
            {
                ConnectToDatabaseAsync(command.DatabaseName, command.Username, command.Password, writerUserPassword)
                    .GetAwaiter()
                    .GetResult();
                // In run mode the service is neither installed nor started here.
                if (!command.RunMode)
                {
                    EnsureServiceInstalled(command.DatabaseName);

                    EnsureServiceStarted(command.DatabaseName);
                }
            });

            // Runs outside Synchronize and blocks for up to one minute until the service has a
            // key.
            ExchangeServiceCertificate(command.DatabaseName);

            _serviceManager.Synchronize(command.DatabaseName, () => SaveServiceCredentials(command.DatabaseName, writerUserPassword));

            var configService = _configurationServiceFactory.GetConfigurationService(command.DatabaseName);
            // Without a writer configuration the log media step is skipped entirely.
            if (configService != null)
            {
                using (var dbAdminClient = await _clientFactory.CreateDbConnectionAsync(command.DatabaseName, command.Username, command.Password))
                {
                    Console.Write("reading log backup media list: ");

                    // Removing the parameter name and trimming turns a reply of "RunDirectoryPath
                    // X" into "X", which is handed to the media list parser.
                    var runDirectory = await dbAdminClient.SendCommandAsync("param_directget RunDirectoryPath").ConfigureAwait(false);
                    runDirectory = runDirectory.Replace("RunDirectoryPath", "").Trim();

                    var mediaList = DbParsing.ParseMediaList(await dbAdminClient.SendCommandAsync("medium_getall"), runDirectory, null);

                    var mediaListArr = mediaList as FileLogInfo[] ?? mediaList.ToArray();

                    WriteOk();
                    
                    // With no log media at all, an empty name is stored without asking.
                    if (mediaListArr.Length == 0)
                    {
                        command.LogMediaName = "";
                    }
                    else
                    {
                        // The default comes first from the configured log media name, then from
                        // the first medium flagged Autolog, then from the first medium listed. For
                        // media LOG1 and LOG2, with LOG2 on Autolog and nothing configured, the
                        // default is LOG2.
                        FileLogInfo auto = mediaListArr.FirstOrDefault(x => x.Autolog);

                        var defaultLogMediaName = configService.Settings.LogSettings.MediaName;

                        if (string.IsNullOrWhiteSpace(defaultLogMediaName) && auto != null)
                        {
                            defaultLogMediaName = auto.Media;
                        }

                        if (string.IsNullOrWhiteSpace(defaultLogMediaName))
                        {
                            defaultLogMediaName = mediaListArr.FirstOrDefault()?.Media;
                        }

                        // A name from the command that is not in the list is dropped, so the user
                        // is asked instead.
                        if (!string.IsNullOrWhiteSpace(command.LogMediaName) && mediaListArr.All(x => x.Media != command.LogMediaName))
                        {
                            command.LogMediaName = null;
                        }

                        // Repeats until a listed name is entered. VerifyMediaName returns an empty
                        // string for an unknown name, which prompts again. Blank input ends the
                        // loop and that blank value is stored.
                        while (string.IsNullOrWhiteSpace(command.LogMediaName))
                        {
                            if (!string.IsNullOrWhiteSpace(defaultLogMediaName))
                            {
                                command.LogMediaName = ConsoleHelper.ReadInputWithDefault(defaultLogMediaName, "Enter log media name (optional): ");
                            }
                            else
                            {
                                Console.Write("Enter log media name (optional): ");
                                command.LogMediaName = Console.ReadLine();
                            }

                            if (string.IsNullOrWhiteSpace(command.LogMediaName))
                            {
                                break;
                            }

                            command.LogMediaName = VerifyMediaName(command.LogMediaName, mediaListArr);
                        }
                    }

                    Console.Write("set log backup media to '" + command.LogMediaName + "': ");

                    // The chosen name is written to the log settings and saved, even when it is
                    // empty.
                    var settingsProvider = new Configuration.WriterSettingsProviderByConfiguration(configService.GetConfiguration());
                    settingsProvider.GetSettings().LogSettings.MediaName = command.LogMediaName;
                    settingsProvider.SaveSettings();

                    WriteOk();
                }
            }
        }

        /// <summary>
        /// "OK" goes to standard error, while the step text before it goes to standard output.
        /// </summary>
        private static void WriteOk()
        {
            var savedColor = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.Green;
            Console.Error.WriteLine("OK");
            Console.ForegroundColor = savedColor;
        }

        private void SaveServiceCredentials(string databaseName, SecureString writerUserPassword)
        {
            Console.Write("updating credentials: ");
            // Credentials are stored under the fixed user name vsswriter, the same user that
            // ConnectToDatabaseAsync creates or updates.
            _credentialsManager.SaveCredentials(
                databaseName,
                "vsswriter",
                writerUserPassword);

            WriteOk();
        }

        private void ExchangeServiceCertificate(string databaseName)
        {
            // Existing credentials are removed first. The poll below then waits until the
            // credentials manager reports a key for this database again.
            _credentialsManager.RemoveCredentials(databaseName);

            Console.Write("waiting for service: ");
            if (!Task.Run(
                    () =>
                        {
                            // The delay comes before each check, so even a key that is already
                            // present costs one second. The outer Wait gives up after one minute
                            // and a timeout is thrown.
                            do
                            {
                                Task.Delay(1000).Wait();
                            }
                            while (!_credentialsManager.IsKeyAvailable(databaseName));
                        })
                .Wait(new TimeSpan(0, 1, 0)))
            {
                throw new TimeoutException("no response from service");
            }

            WriteOk();
        }

        /// <summary>
        /// Signs in as the dba, checks the database version, then makes sure vsswriter exists and
        /// holds all seven rights listed below. The dbm session is closed in the finally block on
        /// every path, including failures.
        /// </summary>
        internal async Task ConnectToDatabaseAsync(
            string databaseName,
            string username,
            SecureString password,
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
                try
                {
                    userRights = await _dbmUserManager.GetUserRightsAsync("vsswriter")
                                     .ConfigureAwait(false);
                }
                catch (Dbm.Exceptions.DbmException x)
                {
                    // Only ERR_NOUSERS leads to creating vsswriter with the writer password and
                    // reading its rights again. Any other dbm error is rethrown.
                    if (x.ErrorId == "ERR_NOUSERS")
                    {
                        Console.WriteLine("not found");

                        Console.Write("creating user vsswriter: ");

                        await _dbmUserManager.CreateUserAsync("vsswriter", writerUserPassword).ConfigureAwait(false);
                        WriteOk();

                        Console.Write("checking user vsswriter: ");
                        userRights = await _dbmUserManager.GetUserRightsAsync("vsswriter").ConfigureAwait(false);
                    }
                    else
                    {
                        throw;
                    }
                }

                WriteOk();
                // Each required right absent from the list is collected. A user holding only
                // Backup and Recovery gets the other five added.
                var userRightsArr = userRights as string[] ?? userRights.ToArray();
                var missingRights = new List<string>();
                if (!userRightsArr.Contains("Backup"))
                {
                    missingRights.Add("Backup");
                }

                if (!userRightsArr.Contains("ParamFull"))
                {
                    missingRights.Add("ParamFull");
                }

                if (!userRightsArr.Contains("DBInfoRead"))
                {
                    missingRights.Add("DBInfoRead");
                }

                if (!userRightsArr.Contains("DBStop"))
                {
                    missingRights.Add("DBStop");
                }

                if (!userRightsArr.Contains("Recovery"))
                {
                    missingRights.Add("Recovery");
                }

                if (!userRightsArr.Contains("EvtDispMgm"))
                {
                    missingRights.Add("EvtDispMgm");
                }

                if (!userRightsArr.Contains("AccessUtility"))
                {
                    missingRights.Add("AccessUtility");
                }

                Console.Write("updating user vsswriter: ");
                // The update always runs, even with an empty list, and always passes the writer
                // password along with the missing rights.
                await _dbmUserManager.UpdateUserAsync("vsswriter", writerUserPassword, missingRights).ConfigureAwait(false);
                WriteOk();
            }
            catch (Dbm.Exceptions.CommunicationException x)
            {
                // Communication errors are printed after the pending step text, then rethrown.
                Console.WriteLine(x.Message);
                throw;
            }
            finally
            {
                _dbmUserManager.Disconnect();
            }
        }

        /// <summary>
        /// Installs the service only when the service manager reports it is not installed.
        /// </summary>
        internal void EnsureServiceInstalled(string databaseName)
        {
            if (_serviceManager.IsServiceInstalled(databaseName))
            {
                return;
            }

            Console.Write("Installing service: ");
            _serviceManager.InstallService(databaseName);

            WriteOk();
        }

        /// <summary>
        /// Starts the service only when it is not already running.
        /// </summary>
        private void EnsureServiceStarted(string databaseName)
        {
            if (_serviceManager.IsServiceRunning(databaseName))
            {
                return;
            }

            Console.Write("starting service: ");
            _serviceManager.StartService(databaseName);

            WriteOk();
        }

        /// <summary>
        /// Returns the name when a listed medium matches it exactly. Otherwise it prints an error
        /// and the media list with file paths, and returns an empty string so the caller asks
        /// again.
        /// </summary>
        private string VerifyMediaName(string name, FileLogInfo[] mediaList)
        {
            if (mediaList.Any(x => x.Media == name))
            {
                return name;
            }

            var savedColor = Console.ForegroundColor;
            try
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("Invalid media name '" + name + "'");
            }
            finally
            {
                // Restoring the color in finally keeps the console from staying red if the write
                // fails.
                Console.ForegroundColor = savedColor;
            }

            Console.WriteLine("\nLOG backup media list:");
            Console.WriteLine("\tName\tPath                                          ");
            Console.WriteLine("\t----------------------------------------------------------------");
            foreach (var fileLogInfo in mediaList)
            {
                Console.WriteLine("\t" + fileLogInfo.Media + "\t" + fileLogInfo.FilePath);
            }

            Console.WriteLine();
            return "";
        }
    }
}
