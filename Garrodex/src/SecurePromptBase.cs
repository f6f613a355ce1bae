/*
 * Base for components that ask for a secret on the console and return it as a SecureString.
 */
using System.Security;

using Spectre.Console;

internal abstract class SecurePromptBase<T> : ComponentBase<T> where T : CommandSettings2
{
    protected static SecureString PromptSecret(string prompt)
    {
        var userPassword = new SecureString();
        // Typed input is masked, and an empty answer is refused, so the prompt asks again.
        var password = AnsiConsole.Prompt(new TextPrompt<string>(prompt)
        {
            IsSecret = true,
            AllowEmpty = false
        });

        foreach (var c in password)
        {
            userPassword.AppendChar(c);
        }

        // Makes the secret read-only so callers cannot change it.
        userPassword.MakeReadOnly();

        return userPassword;
    }
}
