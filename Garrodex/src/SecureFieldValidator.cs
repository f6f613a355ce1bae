using Spectre.Console;
using Spectre.Console.Cli;
using Garrodex.MaxDb.Vss;

/// <summary>
/// Settings that split a comma-separated password value into a plain and a secure part.
/// </summary>
internal partial class SecureFieldValidator : CommandSettings2
{
    private string? _administratorUserPassword;
    private System.Security.SecureString? _administratorProtectedPassword;

    /// <summary>
    /// Splits a comma-separated password value before validating the settings.
    /// </summary>
    /// <returns>A validation result indicating success or failure.</returns>
    public override ValidationResult Validate()
    {
        if(AdministratorUserPassword is null)
            return base.Validate();

        if (!AdministratorUserPassword.Contains(","))
        {
            return base.Validate();
        }

        // For "a,b,c", the plain part is "a" and the secure part is "b,c".
        var split = AdministratorUserPassword.Split(new[] { ',' }, 2);
        AdministratorUserPassword = split[0];

        ProtectAdministratorPassword(new System.Security.SecureString());
        foreach(var chr in split[1])
            DangerousGetAdministratorProtectedPassword().AppendChar(chr);

        DangerousGetAdministratorProtectedPassword().MakeReadOnly();
        
        return base.Validate();
    }
}
