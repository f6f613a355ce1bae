/*
 * When the command has no installation name, lists the database's installations that have a JDBC
 * client, asks the user to pick one by index or name, and stores the choice on the command before
 * passing it to the wrapped handler. A name given on the command line skips the prompt. If no
 * configuration service exists for the database, it prints a message, sets exit code -1 and
 * returns without calling the inner handler.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Garrodex.MaxDb.Vss.Commands.Configure
{
    internal class SelectClientInputDecorator<TCommand> : ConsoleCommandHandler<TCommand>
        where TCommand: SetClientInstallationCommand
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
            var configService = _configurationServiceFactory.GetConfigurationService(command.DatabaseName);
            if (configService == null)
            {
                Console.WriteLine("no configuration found");
                command.ExitCode = -1;
                return;
            }

            if (string.IsNullOrWhiteSpace(command.InstallationName))
            {

                // Materialized so Count, IndexOf and indexing work on one snapshot; an empty list
                // throws instead of prompting with nothing to choose.
                var dbmInstallations = configService.GetDatabaseInstallationsWithClients().ToList();
                if (dbmInstallations.Count == 0)
                {
                    throw new Exception("could not find any MaxDB installation with JDBC client installed.");
                }

                // For database "abc" it first looks for "CL_ABC", then "ABC"; if neither is listed
                // the index stays -1 and no row is marked as default.
                var defaultInstallation = dbmInstallations.IndexOf("CL_"+configService.DatabaseName.ToUpperInvariant());
                if (defaultInstallation == -1)
                    defaultInstallation = dbmInstallations.IndexOf(configService.DatabaseName.ToUpperInvariant());
                

                Console.WriteLine("found MaxDB installations with JDBC client installed:");
                Console.WriteLine();

                while (true)
                {

                    for (var i = 0; i < dbmInstallations.Count; i++)
                    {
                        // The current color is saved and restored so that only the default row is
                        // printed in green.
                        var color = Console.ForegroundColor;
                        if (i == defaultInstallation)
                            Console.ForegroundColor = ConsoleColor.Green;

                        Console.Write($"[  {i}  ]\t -  {dbmInstallations[i]}");
                        if (i == defaultInstallation)
                            Console.Write($" (default)");

                        Console.ForegroundColor = color;
                        Console.WriteLine();
                    }
                    Console.WriteLine();

                    var grayColor = Console.ForegroundColor;
                    Console.ForegroundColor = ConsoleColor.DarkGray;
                    Console.WriteLine("[     ]\t -  use default (empty input)");
                    Console.ForegroundColor = grayColor;

                    Console.WriteLine();

                    Console.Write("Select MaxDB installation for JDBC client: ");
                    // A null from ReadLine means the input stream ended, so the loop stops here
                    // instead of asking again.
                    var input = Console.ReadLine() ?? throw new ApplicationException("Missing installation (-i).");

                    // Input that matches a listed name once uppercased is replaced by the
                    // uppercase form, so "cl_abc" selects "CL_ABC".
                    if (dbmInstallations.Contains(input?.ToUpperInvariant()))
                        input = input?.ToUpperInvariant();

                    // Empty input is accepted as is and later resets the lookup to default; the end
                    // of input fails above.
                    if (dbmInstallations.Contains(input) || input == string.Empty)
                    {
                        command.InstallationName = input;
                        break;
                    }


                    // Names are checked before indexes, so input that is both a listed name and a
                    // number is taken as a name.
                    int inputAsNumber;
                    try
                    {
                        inputAsNumber= Convert.ToInt32(input);
                    }
                    catch (Exception)
                    {
                        // Text that is not an integer, or is out of Int32 range, becomes -2, which
                        // fails the range check below and leads to a new prompt.
                        inputAsNumber = -2;
                    }

                    // With three installations, input "1" selects the second entry; "3" or "-1" is
                    // rejected.
                    if (inputAsNumber > -1 && inputAsNumber < dbmInstallations.Count)
                    {
                        command.InstallationName = dbmInstallations[inputAsNumber];
                        break;
                    }

                    Console.WriteLine("Invalid input - please try again.");
                    Console.WriteLine();
                }
            }

            // Reached with either the original name, the chosen name, or an empty string for the
            // default.
            await _handler.HandleAsync(command).ConfigureAwait(false);
        }

        
    }
}
