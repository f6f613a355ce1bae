/*
 * Resolves a Windows identity into the security identifiers treated as equivalent to it: the
 * constructor translates it to an account name, and the built-in Administrators group expands to
 * two well-known SIDs.
 */
using System.IO.Pipes;
using System.Runtime.Versioning;
using System.Security.AccessControl;
using System.Security.Principal;
using Serilog;
using IO = System.IO;

[SupportedOSPlatform("Windows")]
public sealed class AccountSidResolver
{
    private readonly IdentityReference _original;
    private readonly IdentityReference[] _other;

    public AccountSidResolver(IdentityReference original)
    {
        _original = original;

        try
        {
            var translatedId = _original.Translate(typeof (NTAccount));

            IdentityReference[] otherIdentities;
            // The string comparison is exact and case-sensitive, so only this spelling takes the
            // two-SID branch; any other account is translated back to one SecurityIdentifier.
            if (translatedId.Value == ("BUILTIN\\Administrators"))

                otherIdentities = new IdentityReference[]
                {
                    new SecurityIdentifier("BA"),
                    new SecurityIdentifier("SY")
                };
            else
                otherIdentities = new IdentityReference[]
                {
                    translatedId.Translate(typeof (SecurityIdentifier))
                };

            _other = otherIdentities;
        }
        catch
        {
            // If either translation throws, the resolver keeps just the original reference, so
            // _other is never left null.
            _other = new IdentityReference[]
            {
                _original
            };
        }
    }

}
