/*
 * Console entry point. It builds a SimpleInjector container, turns the first argument into a
 * command object, parses the remaining arguments into it, then resolves and runs the decorated
 * handler for the command's runtime type. Input errors and handler errors are flagged in red on
 * standard error and rethrown to one outer catch, which prints the message and returns -1;
 * otherwise the command's ExitCode is returned.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Common.Logging;
using SimpleInjector;
using LORSAVIA.MaxDb.Vss.Commands;
using LORSAVIA.MaxDb.Vss.Commands.Configure;
using LORSAVIA.MaxDb.Vss.Commands.Db;
using LORSAVIA.MaxDb.Vss.Commands.Licensing;
using LORSAVIA.MaxDb.Vss.Commands.Read;

namespace LORSAVIA.MaxDb.Vss
{
    internal class Program
    {
        private static int Main(string[] args)
        {
            var versionInfo = FileVersionInfo.GetVersionInfo(typeof(Program).Assembly.Location);
            Console.Out.WriteLine($"WelviFen VSS Writer - Standalone Configuration Tool {versionInfo.ProductVersion}");
            Console.Out.WriteLine();

            var container = new Container();
            // Each entry maps a lowercase command name to a factory, so every run gets a fresh
            // command object.
            container.RegisterSingleton(
                (ICommandBuilder) new CommandBuilder
                {
                    {@"read", () => new ReadCommand()},
                    {@"connect", () => new ConnectCommand()},
                    {@"disconnect", () => new DisconnectCommand()},
                    {@"getkey", () => new GetInstanceKeyCommand()},
                    {@"instlicense", () => new InstallLicenseCommand()},
                    {@"enableconfigset", () => new EnableConfigSetCommand()},
                    {@"autorecovery", () => new TriggerRecoveryCommand()},
                    {@"setdbinst", () => new SetClientInstallationCommand()}
                });
            container.RegisterSingleton<ILogManager, Common.Logging.LogManager>();
            container.RegisterSingleton<IFileSystemService, FileSystemService>();
            container.RegisterSingleton<ILicenseService, LicenseService>();
            container.RegisterSingleton<IDbmSessionProviderFactory, DbmSessionProviderFactory>();
            container.RegisterSingleton<IWriterConfigurationServiceFactory, WriterConfigurationServiceFactory>();
            // These three are transient, so each handler resolution gets new instances, while the
            // services above are shared singletons.
            container.Register<IWriterServiceManager, WriterServiceManager>();
            container.Register<IWriterCredentialsManager, WriterCredentialsManager>();
            container.Register<IDbmUserManager, DbmUserManager>();
            // Registers every closed ICommandHandler implementation found in the assemblies
            // already loaded.
            container.Register(typeof(ICommandHandler<>), AppDomain.CurrentDomain.GetAssemblies());
            // SimpleInjector wraps decorators in registration order, with the last one registered
            // outermost. For commands that all of them apply to, InstallLicenseInputDecorator runs
            // first, DbNameInputDecorator next, and RecoveryMetadataLookupDecorator sits directly
            // around the handler. Reordering these lines changes which prompts and checks run
            // before the command's values reach the handler.
            container.RegisterDecorator(typeof(ICommandHandler<>), typeof(RecoveryMetadataLookupDecorator<>));
            container.RegisterDecorator(typeof(ICommandHandler<>), typeof(FormatConsoleDecorator<>));
            container.RegisterDecorator(typeof(ICommandHandler<>), typeof(SelectClientInputDecorator<>));
            container.RegisterDecorator(typeof(ICommandHandler<>), typeof(WriterPasswordInputDecorator<>));
            container.RegisterDecorator(typeof(ICommandHandler<>), typeof(DbCommandInputDecorator<>));
            container.RegisterDecorator(typeof(ICommandHandler<>), typeof(DbNameInputDecorator<>));
            container.RegisterDecorator(typeof(ICommandHandler<>), typeof(InstallLicenseInputDecorator<>));
            // Verify builds every registration now, so container errors surface before any
            // argument is read.
            container.Verify();

            ConsoleCommand command = null;
            try
            {
                string commandName;
                try
                {
                    // With no arguments, the message lists every registered command name, each
                    // prefixed by a space.
                    if (args.Length == 0)
                    {
                        throw new ApplicationException(container.GetInstance<ICommandBuilder>().GetNames().Aggregate(@"Missing command name, available commands:", (current, name) => current + $@" {name}"));
                    }
                    // Lowercasing makes command names case-insensitive, e.g. "READ" finds "read".
                    commandName = args[0].ToLowerInvariant();

                    command = container.GetInstance<ICommandBuilder>().CreateNew(commandName);
                    if (command == null)
                    {
                        throw new ApplicationException($"invalid command '{commandName}'.");
                    }

                    // A parse failure returns -1 directly, without printing the Input Error line.
                    if (!command.ParseArguments(args.Skip(1).ToArray()))
                    {
                        return -1;
                    }
                }
                catch (Exception)
                {
                    // Marks failures from name lookup or parsing, then rethrows so the outer catch
                    // prints the message.
                    var color = Console.ForegroundColor;
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.Error.WriteLine("Input Error");
                    Console.ForegroundColor = color;
                    throw;
                }

                // The handler is resolved by the command's runtime type. The outermost resolved
                // object must implement IConsoleCommandHandler, or the cast yields null and no
                // handler runs.
                var handlerType = typeof(ICommandHandler<>).MakeGenericType(command.GetType());
                var handler = container.GetInstance(handlerType) as IConsoleCommandHandler;

                try
                {
                    handler?.Handle(command);
                    Console.WriteLine();
                    Console.Write($"command {commandName} ");
                    var color = Console.ForegroundColor;
                    Console.ForegroundColor = ConsoleColor.Green;
                    Console.WriteLine(@"succeeded");
                    Console.ForegroundColor = color;
                }
                catch (Exception)
                {
                    var color = Console.ForegroundColor;
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.Error.WriteLine("Failed");
                    Console.ForegroundColor = color;
                    throw;
                }

                // ExitCode stays 0 unless the handler set it.
                return command.ExitCode;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Message: {ex.Message}");
                // Debug mode adds the full exception text; it is not available when the failure
                // happened before a command object existed.
                if (command != null && command.DebugMode)
                {
                    Console.WriteLine($"Debug Message: {ex}");
                }
                return -1;
            }
        }
    }

    /// <summary>
    /// Decorator that writes one blank line before the wrapped handler runs.
    /// </summary>
    internal class FormatConsoleDecorator<TCommand> : ICommandHandler<TCommand>
        where TCommand : ConsoleCommand
    {
        private readonly ICommandHandler<TCommand> _handler;

        public FormatConsoleDecorator(ICommandHandler<TCommand> handler)
        {
            _handler = handler;
        }

        public void Handle(TCommand command)
        {
            Console.WriteLine();
            _handler.Handle(command);
        }
    }
}
