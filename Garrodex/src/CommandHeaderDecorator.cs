/*
 * Wraps another command executor, printing a blank line before it runs and, only when it returns
 * zero, a horizontal rule and a usage line built from the command name.
 */
using Spectre.Console;
using Spectre.Console.Cli;

internal sealed class CommandHeaderDecorator<TSettings> : 
    ICommandExecutor<TSettings> where TSettings : CommandSettings2
{
    private readonly ICommandExecutor<TSettings> _impl;

    public CommandHeaderDecorator(ICommandExecutor<TSettings> impl)
    {
        _impl = impl;
    }

    public async ValueTask<int> ExecuteAsync(CommandContext context,
        TSettings settings, CancellationToken cancellationToken)
    {
        AnsiConsole.WriteLine();

        var result = await _impl.ExecuteAsync(context, settings, cancellationToken);

        // Any nonzero exit code passes through unchanged and skips the usage output.
        if (result != default)
            return result;

        AnsiConsole.Write(new Rule());
        AnsiConsole.MarkupLine($"Usage: {Markup.Escape(context.Name)} [green]<args>[/] [grey][[Options]][/]");

        return 0;

    }
}
