/*
 * Settles a choice on a prompt model, then hands the model to an ICommandExecutor. A preset
 * Selection missing from ChoiceCatalog throws when the run is unattended. Otherwise the message is
 * printed and Selection is cleared, so the user is asked instead. A non-empty Selection or an
 * unattended run skips the prompt. Otherwise a Spectre.Console selection prompt lists the
 * catalog's values plus one extra entry.
 */
using Spectre.Console;

internal sealed class ChoicePromptHandler<T> : ComponentBase<T> where T : PromptModelBase
{
    private readonly ICommandExecutor<T> _commandExecutor;

    public ChoicePromptHandler(ICommandExecutor<T> commandExecutor)
    {
        _commandExecutor = commandExecutor;
    }

    public override async ValueTask<int> RunAsync(T model)
    {
        if (!string.IsNullOrWhiteSpace(model.Selection) && !ChoiceCatalog.Contains(model.Selection))
        {
            if (model.Unattended)
            {
                throw new InvalidOperationException(LookupStrings.Get(-574877275) + model.Selection +
                                                    LookupStrings.Get(-574874509));
            }

            AnsiConsole.WriteLine(LookupStrings.Get(-574877275) + model.Selection + LookupStrings.Get(-574874509));
            model.Selection = string.Empty;
        }

        // Unattended runs reach the executor even when Selection is empty.
        if (!string.IsNullOrWhiteSpace(model.Selection) || model.Unattended)
        {
            return await _commandExecutor.ExecuteAsync(GetContext(), model, GetCancellationToken())
                .ConfigureAwait(false);
        }

        var prompt = new SelectionPrompt<string>
        {
            Title = LookupStrings.Get(-574877375),
            DisabledStyle = Style.Parse(LookupStrings.Get(-574873769)),
            HighlightStyle = Style.Parse(LookupStrings.Get(-574873792))
        };
        prompt.AddChoices(ChoiceCatalog.GetChoices().Values);
        prompt.AddChoice(LookupStrings.Get(-574873837));

        var selection = AnsiConsole.Prompt(prompt);
        // Picking the extra entry added above returns -1, and the executor is never called.
        if (selection == LookupStrings.Get(-574873837))
        {
            return -1;
        }

        model.Selection = selection;
        return await _commandExecutor.ExecuteAsync(GetContext(), model, GetCancellationToken())
            .ConfigureAwait(false);
    }
}
