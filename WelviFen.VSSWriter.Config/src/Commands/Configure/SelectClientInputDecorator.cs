/*
 * Fills in the client installation name interactively when the command lacks one, then hands the
 * command to the wrapped handler. It lists the MaxDB installations that have a JDBC client and
 * marks a suggested entry. It then loops until the input is a listed name, a valid index into the
 * list or empty.
 */
using System;
using System.Linq;
using LORSAVIA.MaxDb.Vss.Commands.Configure;

namespace LORSAVIA.MaxDb.Vss.Commands.Configure
{
    internal class SelectClientInputDecorator<TCommand> : ConsoleCommandHandler<TCommand>
        where TCommand : SetClientInstallationCommand
    {
        private readonly ICommandHandler<TCommand> _handler;
        private readonly IWriterConfigurationServiceFactory _configurationServiceFactory;

        public SelectClientInputDecorator(IWriterConfigurationServiceFactory configurationServiceFactory, ICommandHandler<TCommand> handler)
        {
            _configurationServiceFactory = configurationServiceFactory;
            _handler = handler;
        }

        public override void Handle(TCommand command)
        {
            var configService = _configurationServiceFactory.GetConfigurationService(command.DatabaseName);
            if (configService == null)
            {
                Console.WriteLine("no configuration found");
                command.ExitCode = -1;
                return;
            }

            // A name given on the command line is passed on unchecked here; only a missing or
            // whitespace name starts the prompt.
            if (string.IsNullOrWhiteSpace(command.InstallationName))
            {
                var installations = configService.GetDatabaseInstallationsWithClients().ToList();
                if (installations.Count == 0)
                {
                    throw new Exception("could not find any MaxDB installation with JDBC client installed.");
                }

                // The suggested entry is CL_ plus the upper-cased database name, else the bare
                // upper-cased name; for database db1 that is CL_DB1, then DB1. With neither
                // present the index stays -1 and nothing is marked.
                var defaultIndex = installations.IndexOf(string.Format("CL_{0}", configService.DatabaseName.ToUpperInvariant()));
                if (defaultIndex == -1)
                {
                    defaultIndex = installations.IndexOf(configService.DatabaseName.ToUpperInvariant());
                }

                Console.WriteLine("found MaxDB installations with JDBC client installed:");
                Console.WriteLine();

                while (true)
                {
                    for (var i = 0; i < installations.Count; i++)
                    {
                        // The color is saved and restored for each line, so only the suggested
                        // entry appears in green.
                        var color = Console.ForegroundColor;
                        if (i == defaultIndex)
                        {
                            Console.ForegroundColor = ConsoleColor.Green;
                        }
                        Console.Write("[  {0}  ]\t -  {1}", i, installations[i]);
                        if (i == defaultIndex)
                        {
                            Console.Write(" (default)");
                        }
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
                    var input = Console.ReadLine() ?? throw new ApplicationException("Missing installation (-i).");
                    // Input that matches a listed name once upper-cased is replaced by that form,
                    // so typing cl_db1 selects CL_DB1.
                    if (installations.Contains(input?.ToUpperInvariant()))
                    {
                        input = input?.ToUpperInvariant();
                    }
                    // Empty input is stored as an empty name, which
                    // SetClientInstallationCommandHandler treats as a reset of the client lookup;
                    // the marked entry is not substituted. A name is tried before an index, so an
                    // installation named 1 wins over index 1.
                    if (installations.Contains(input) || input == string.Empty)
                    {
                        command.InstallationName = input;
                        break;
                    }

                    int index;
                    try
                    {
                        // Non-numeric input becomes -2 so it fails the range check.
                        index = Convert.ToInt32(input);
                    }
                    catch (Exception)
                    {
                        index = -2;
                    }
                    // Only 0 to Count-1 is accepted; with three entries, 2 selects the last one
                    // and 3 falls through to the retry message.
                    if (index > -1 && index < installations.Count)
                    {
                        command.InstallationName = installations[index];
                        break;
                    }

                    Console.WriteLine("Invalid input - please try again.");
                    Console.WriteLine();
                }
            }
            _handler.Handle(command);
        }
    }
}
