/*
 * Makes sure a user name and a non-empty password are present before passing the settings to the
 * injected executor. Whichever is missing is asked for on the console, unless the run is
 * non-interactive.
 */
using Spectre.Console;

internal sealed class CommandHandler<TSettings> : SecurePromptBase<TSettings>
    where TSettings : SecureFieldValidator
{
    private ICommandExecutor<TSettings> _executor;

    public CommandHandler(ICommandExecutor<TSettings> executor)
    {
        _executor = executor;
    }

    public override async ValueTask<int> HandleAsync(TSettings settings)
    {
        // Non-interactive runs cannot prompt, so a missing user name or an empty or missing password
        // fails at once.
        if (settings.NonInteractive &&
            (string.IsNullOrWhiteSpace(settings.UserName) || settings.GetPassword() == null || settings.GetPassword().Length == 0))
            throw new InvalidOperationException(LookupStrings.jl(-574879528));

        // The question repeats until a non-blank name is given, because whitespace-only answers
        // count as missing.
        while (string.IsNullOrWhiteSpace(settings.UserName))
            settings.UserName = AnsiConsole.Ask<string>(LookupStrings.jl(-574879604), LookupStrings.jl(-574879573));

        // A null or zero-length password both count as missing, so the secret prompt repeats until
        // something is entered.
        while (settings.GetPassword() == null || settings.GetPassword().Length == 0)
        {
            settings.SetPassword(PromptSecret(LookupStrings.jl(-574879659)));
            Console.WriteLine();
        }

        // The context and cancellation token come from the base class, and the executor's int
        // result is returned unchanged.
        return await _executor.ExecuteAsync(GetContext(), settings, GetCancellationToken()).ConfigureAwait(false);
    }
}
