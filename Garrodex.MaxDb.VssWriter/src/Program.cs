/*
 * A Spectre.Console.Cli command that builds a generic host with HostingExtensions.BuildHost,
 * passing it the secrets id and RegisterSsm flag from its settings, then runs the host until it
 * stops or the token cancels.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Spectre.Console.Cli;

public sealed partial class HostRunCommand : AsyncCommand<HostRunCommand.HostRunSettings>
{
    public override async Task<int> ExecuteAsync(CommandContext context, HostRunCommand.HostRunSettings settings, CancellationToken cancellationToken)
    {
        var secretsId = settings.SecretsId;

        await HostingExtensions.BuildHost(Host.CreateDefaultBuilder(), secretsId, settings.RegisterSsm)
            .RunAsync(cancellationToken);

        // Exit code 0 after the host run ends; exceptions from RunAsync propagate instead.
        return 0;
    }

    public sealed partial class HostRunSettings : CommandSettings
    {
        private readonly string _secretsIdOption;
        private readonly bool _registerSsm;
    }
}
