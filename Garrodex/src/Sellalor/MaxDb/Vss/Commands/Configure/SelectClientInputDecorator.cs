/*
 * Wraps the handler for client installation commands. When no installation name was given, it asks
 * at the console which MaxDB installation with a JDBC client to use, then passes the command on.
 * It lists the installations from the database's writer configuration and highlights a default. It
 * loops until the input names a listed installation, gives a valid index, or is empty. The choice
 * is written into the command, so the inner handler sees it as if it had come from -i. A missing
 * configuration ends the command with exit code -1 and the inner handler is not called.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Sellalor.MaxDb.Vss.Commands.Configure
{
    internal class SelectClientInputDecorator<TCommand> : ConsoleCommandHandler<TCommand> where TCommand : SetClientInstallationCommand
    {
        private readonly IAsyncCommandHandler<TCommand> _handler;
        private readonly IWriterConfigurationServiceFactory _configurationServiceFactory;

        public SelectClientInputDecorator(IWriterConfigurationServiceFactory configurationServiceFactory, IAsyncCommandHandler<TCommand> handler)
        {
            _configurationServiceFactory = configurationServiceFactory;
            _handler = handler;
        }

        public override async Task HandleAsync(TCommand command)
        {
            // get configuration
            var configService = _configurationServiceFactory.GetConfigurationService(command.DatabaseName);
            // This repeats the inner handler's check so the user is not asked to choose for a
            // database that has no configuration.
            if (configService == null)
            {
                Console.WriteLine("no configuration found");
                command.ExitCode = -1;
                return;
            }

            // A name passed with -i skips the prompt; the inner handler then validates it.
            if (string.IsNullOrWhiteSpace(command.InstallationName))
            {
                var installations = configService.GetDatabaseInstallationsWithClients().ToList();

                if (installations.Count == 0)
                {
                    throw new Exception("could not find any MaxDB installation with JDBC client installed.");
                }

                // The default is the installation named "CL_" plus the upper-cased database name,
                // then the one named after the database alone. For database "db1" it looks for
                // "CL_DB1", then "DB1". If neither is listed, the index stays -1 and no entry is
                // highlighted.
                var defaultInstIdx = installations.IndexOf("CL_" + configService.DatabaseName.ToUpperInvariant());
                if (defaultInstIdx == -1)
                {
                    defaultInstIdx = installations.IndexOf(configService.DatabaseName.ToUpperInvariant());
                }

                Console.WriteLine("found MaxDB installations with JDBC client installed:");
                Console.WriteLine();

                while (true)
                {
                    for (int i = 0; i < installations.Count; i++)
                    {
                        var save = Console.ForegroundColor;

                        if (i == defaultInstIdx)
                        {
                            Console.ForegroundColor = ConsoleColor.Green;
                        }

                        Console.Write($"[  {i}  ]\t -  {installations[i]}");
                        if (i == defaultInstIdx)
                        {
                            Console.Write(" (default)");
                        }

                        Console.ForegroundColor = save;
                        Console.WriteLine();
                    }

                    Console.WriteLine();
                    var saveColor = Console.ForegroundColor;
                    Console.ForegroundColor = ConsoleColor.DarkGray;
                    Console.WriteLine($"[     ]\t -  use default (empty input)");
                    Console.ForegroundColor = saveColor;

                    Console.WriteLine();
                    Console.Write("Select MaxDB installation for JDBC client: ");
                    var input = Console.ReadLine() ?? throw new ApplicationException("Missing installation (-i).");
                    // A typed name is accepted in any case when its upper-cased form is listed, so
                    // "cl_db1" becomes "CL_DB1".
                    if (installations.Contains(input?.ToUpperInvariant()))
                    {
                        input = input?.ToUpperInvariant();
                    }

                    // Empty input clears the name, which the inner handler takes as a reset to the
                    // default lookup; the end of input fails above.
                    if (installations.Contains(input) || input == string.Empty)
                    {
                        command.InstallationName = input;
                        break;
                    }
                    
                    int idx;
                    try
                    {
                        // -2 marks text that is not a number.
                        idx = Convert.ToInt32(input);
                    }
                    catch (Exception)
                    {
                        idx = -2;
                    }

                    // Only indices 0 to Count-1 select an entry. Input such as "-1", a number out
                    // of range, or the -2 marker falls through to the retry message. Names are
                    // matched before numbers, so an installation named "1" wins over index 1.
                    if (idx > -1 && idx < installations.Count)
                    {
                        command.InstallationName = installations[idx];
                        break;
                    }

                    Console.WriteLine("Invalid input - please try again.");
                    Console.WriteLine();
                }
            }

            // Runs for both a prompted name and one supplied as an argument.
            await _handler.HandleAsync(command).ConfigureAwait(false);
        }
    }
}
