/*
 * Entry point of the command-line client. It registers services, command factories and every
 * IAsyncCommandHandler implementation in a Simple Injector container and verifies it. It then
 * turns the first argument into a command object and runs that command's handler through the
 * decorator chain. Argument errors print "Input Error" and handler errors print "Failed"; in both
 * cases the message is printed and -1 returned. On success it prints a green success line and
 * returns the command's own exit code.
 */
using Common.Logging;
using Sellalor.MaxDb.Vss.Commands;
using Sellalor.MaxDb.Vss.Commands.Configure;
using Sellalor.MaxDb.Vss.Commands.Db;
using Sellalor.MaxDb.Vss.Commands.Licensing;
using Sellalor.MaxDb.Vss.Commands.Read;
using SimpleInjector;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace Sellalor.MaxDb.Vss
{
    class Program
    {
        static async Task<int> Main(string[] args)
        {
            FileVersionInfo info = FileVersionInfo.GetVersionInfo(typeof(Program).Assembly.Location);
            Console.Out.WriteLine("WelviFen VSS Writer - commandline client " + info.ProductVersion);
            Console.Out.WriteLine();

            Container container = new Container();

            // Each entry builds a fresh command. Keys must be lower case, because the typed name
            // is lowercased before lookup.
            container.RegisterInstance<ICommandBuilder>(new CommandBuilder
            {
                { "read", () => new ReadCommand() },
                { "connect", () => new ConnectCommand() },
                { "disconnect", () => new DisconnectCommand() },
                { "getkey", () => new GetInstanceKeyCommand() },
                { "instlicense", () => new InstallLicenseCommand() },
                { "enableconfigset", () => new EnableConfigSetCommand() },
                { "autorecovery", () => new TriggerRecoveryCommand() },
                { "setdbinst", () => new SetClientInstallationCommand() },
            });

            // Singletons live for the whole run. The Register calls below use the transient
            // default, which gives a new instance on each resolve, so state such as a cached
            // database list or an open admin client is not shared between resolves.
            container.RegisterSingleton<ILogManager, global::Common.Logging.LogManager>();
            container.RegisterSingleton<IFileSystemService, FileSystemService>();
            container.RegisterSingleton<ILicenseService, LicenseService>();

            container.RegisterSingleton<IDbAdminClientFactory, DbAdminClientFactory>();
            container.RegisterSingleton<IWriterConfigurationServiceFactory, WriterConfigurationServiceFactory>();

            container.Register<IWriterServiceManager, WriterServiceManager>();
            container.Register<IWriterCredentialsManager, WriterCredentialsManager>();
            container.Register<IDbmUserManager, DbmUserManager>();
            container.Register<ILocalDatabaseLocator, LocalDatabaseLocator>();

            container.Register<IXServerInfoProvider, XServerInfoProvider>();

            // Registers every closed IAsyncCommandHandler implementation found in the loaded
            // assemblies.
            container.Register(typeof(IAsyncCommandHandler<>), AppDomain.CurrentDomain.GetAssemblies());

            // Simple Injector wraps each decorator around those registered before it.
            // PrecheckDecorator is therefore outermost and runs first, and
            // RecoveryMetadataLookupDecorator sits next to the handler.
            container.RegisterDecorator(typeof(IAsyncCommandHandler<>), typeof(RecoveryMetadataLookupDecorator<>));
            container.RegisterDecorator(typeof(IAsyncCommandHandler<>), typeof(FormatConsoleDecorator<>));
            container.RegisterDecorator(typeof(IAsyncCommandHandler<>), typeof(WriterPasswordInputDecorator<>));
            container.RegisterDecorator(typeof(IAsyncCommandHandler<>), typeof(DbCommandInputDecorator<>));
            container.RegisterDecorator(typeof(IAsyncCommandHandler<>), typeof(InstallLicenseInputDecorator<>));
            container.RegisterDecorator(typeof(IAsyncCommandHandler<>), typeof(SelectClientInputDecorator<>));
            container.RegisterDecorator(typeof(IAsyncCommandHandler<>), typeof(DbNameInputDecorator<>));
            container.RegisterDecorator(typeof(IAsyncCommandHandler<>), typeof(PrecheckDecorator<>));
            // Verify builds the whole object graph now, so a registration error fails at start-up,
            // before any command is parsed.
            container.Verify();

            ConsoleCommand cmd = null;

            try
            {
                string commandName;
                try
                {
                    if (args.Length == 0)
                    {
                        // With no arguments, the error lists every registered command name, as in
                        // "Missing command name, available commands: read connect ...".
                        throw new ApplicationException(container.GetInstance<ICommandBuilder>().GetNames().Aggregate("Missing command name, available commands:", (current, name) => current + " " + name));
                    }

                    commandName = args[0].ToLowerInvariant();
                    cmd = container.GetInstance<ICommandBuilder>().CreateNew(commandName);

                    if (cmd == null)
                    {
                        throw new ApplicationException("invalid command '" + commandName + "'.");
                    }

                    // When parsing returns false, the method returns -1 without the Input Error
                    // banner.
                    if (!cmd.ParseArguments(args.Skip(1).ToArray()))
                    {
                        return -1;
                    }
                }
                catch (Exception)
                {
                    // Command arguments error
                    ConsoleColor prevColor = Console.ForegroundColor;
                    // The color is restored before the rethrow; the outer catch then prints the
                    // message and returns -1.
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.Error.WriteLine("Input Error");
                    Console.ForegroundColor = prevColor;
                    throw;
                }

                if (cmd.DebugMode)
                {
                    // Debug mode sends Trace output to the console, and the outer catch then also
                    // prints the full exception.
                    var trace = new ConsoleTraceListener();
                    Trace.Listeners.Add(trace);
                }

                // The handler is resolved from the command's runtime type, already wrapped in the
                // decorators: a ReadCommand gives IAsyncCommandHandler<ReadCommand>.
                Type commandHandlerType = typeof(IAsyncCommandHandler<>).MakeGenericType(cmd.GetType());
                var handler = container.GetInstance(commandHandlerType) as IConsoleCommandHandler;

                try
                {
                    // If the resolved object does not implement IConsoleCommandHandler, no handler
                    // runs, and success is still printed.
                    if (handler != null)
                    {
                        await handler.HandleAsync(cmd).ConfigureAwait(false);
                    }

                    Console.WriteLine();
                    Console.Write("command " + commandName + " ");
                    ConsoleColor prevColor = Console.ForegroundColor;
                    Console.ForegroundColor = ConsoleColor.Green;
                    Console.WriteLine("succeeded");
                    Console.ForegroundColor = prevColor;
                }
                catch (Exception)
                {
                    ConsoleColor prevColor = Console.ForegroundColor;
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.Error.WriteLine("Failed");
                    Console.ForegroundColor = prevColor;
                    throw;
                }

                // On success the result is the command's ExitCode; any exception ends in -1.
                return cmd.ExitCode;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Message: " + ex.Message);
                // Only the message is printed, unless the command was parsed with debug mode on.
                if (cmd != null && cmd.DebugMode)
                {
                    Console.WriteLine($"Debug Message: {ex}");
                }

                return -1;
            }
        }
    }
}
