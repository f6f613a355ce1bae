/*
 * Sets up and runs the command-line application. Main fixes the culture, can switch to a plain
 * console, prints a version banner and stops on non-Windows systems before anything else is built.
 * It then loads optional JSON settings and registers services and every command executor of the
 * assembly in a SimpleInjector container. It also wraps each executor in a chain of decorators.
 * Spectre.Console.Cli resolves commands from the container through a registration adapter and runs
 * them with the given arguments.
 */
using System.Diagnostics;
using System.Globalization;
using Garrodex.MaxDb.Vss.Security;
using Garrodex.MaxDb.Vss;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Spectre.Console;
using Spectre.Console.Cli;
using Spectre.Console.Cli.Help;

internal sealed class Program
{
    private static async Task<int> Main(string[] args)
    {

        // Setting the default culture for new threads keeps number and date formatting independent
        // of the machine's regional settings.
        CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("en-US");
        CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.DefaultThreadCurrentCulture;

        // This is checked before any output is written, so the banner below is already printed
        // without color or ANSI codes.
        if (args.Contains("--no-color"))
        {
            AnsiConsole.Console = AnsiConsole.Create(new AnsiConsoleSettings
            {
                Interactive = InteractionSupport.No,
                ColorSystem = ColorSystemSupport.NoColors,
                Ansi = AnsiSupport.No
            });
        }

        var extendedVersion = FileVersionInfo.GetVersionInfo(typeof(Program).Assembly.Location);
        // ProductVersion can be null, so falling back to an empty string keeps the markup valid,
        // and Escape keeps brackets in the version from being read as markup.
        AnsiConsole.MarkupLine($"Welvifen VSSClient [grey]{Markup.Escape(extendedVersion.ProductVersion ?? string.Empty)}[/][grey]  MIT License[/]");
        AnsiConsole.WriteLine();

        if (!System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
        {
            throw new PlatformNotSupportedException("VSS writers are only supported on Windows.");
        }

        var configurationBuilder = new ConfigurationBuilder();

        // Both files are optional and are skipped when missing, and keys in the second file
        // override matching keys from the first.
        configurationBuilder.AddJsonFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "appsettings.json"),
            true);
        configurationBuilder.AddJsonFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dbmvss.json"),
            true);

        IConfiguration configuration = configurationBuilder.Build();

        var container = new SimpleInjector.Container();
        container.RegisterInstance(configuration);
        // Plain Register uses SimpleInjector's transient lifestyle, so a new instance is created
        // on each resolve, unlike the RegisterSingleton entries.
        container.Register<ILogger, SpectreDbmLogger>();
        container.RegisterSingleton<IFileSystemService, FileSystemService>();
        container.RegisterSingleton<ILicenseService, LicenseService>();
        container.RegisterSingleton<IWriterConfigurator, WriterConfigService>();
        container.RegisterSingleton<ILoggerFactory, NullLoggerFactory>();
        container.RegisterSingleton<IDbAdminClientFactory, DbAdminClientFactory>();
        container.RegisterSingleton<IConfigurationRegistry, ContainerHolder>();
        container.Register<IStateStore, BackupToolRunner>();
        container.Register<ICredentialWriter, CredentialWriter>();
        container.Register<IDbConnectionService, DbAdminSession>();
        container.RegisterInstance<ISecurityService>(new SecurityService(new NullLogger<SecurityService>()));
        container.RegisterSingleton<IWatchdogConfigurator, WatchdogConfigurator>();
        container.Register<IKeyValueWriter, WindowsSecurityConnector>();
        container.Register<IDiscSysService, DiscSysService>();
        container.Register<CacheStorage, DatabaseCache>();
        container.RegisterInstance(new ApiRequestPacketBuilder());
        container.Register<IStatusCheck, WindowsDatabaseProvider>();

        // Registers every closed implementation of ICommandExecutor found in this assembly.
        container.Register(typeof(ICommandExecutor<>), typeof(Program).Assembly);


        // SimpleInjector applies decorators in registration order, so the last one registered
        // wraps all others. JobScheduleProvider is outermost, and ConfigurationSResolverDecorator
        // sits directly around the command executor.
        container.RegisterDecorator(typeof(ICommandExecutor<>), typeof(ConfigurationSResolverDecorator<>));
        container.RegisterDecorator(typeof(ICommandExecutor<>), typeof(CommandHeaderDecorator<>));
        container.RegisterDecorator(typeof(ICommandExecutor<>), typeof(ChoicePromptHandler<>));
        container.RegisterDecorator(typeof(ICommandExecutor<>), typeof(PipeRequestDecorator<>));
        container.RegisterDecorator(typeof(ICommandExecutor<>), typeof(CommandHandler<>));
        container.RegisterDecorator(typeof(ICommandExecutor<>), typeof(TraceableDecorator<>));
        container.RegisterDecorator(typeof(ICommandExecutor<>), typeof(CatchException<>));
        container.RegisterDecorator(typeof(ICommandExecutor<>), typeof(JobScheduleProvider<>));

        var registrationAdapter = new TypeRegistrationAdapter(container);

        container.Collection.Append<IHelpProvider, HelpProvider>();
        container.Collection.Append<ICommandInterceptor, ExceptionHandler>();
        container.Collection.Append<ICommandInterceptor, SentryHandler>();

        var app = new CommandApp(registrationAdapter);

        app.Configure(Configure);
        return await app.RunAsync(args);

        void Configure(IConfigurator config)
        {
            config.SetApplicationName("maxmimbackutil");
            // Asks Spectre.Console.Cli to validate the examples declared for commands.
            config.ValidateExamples();
        }
    }
}
