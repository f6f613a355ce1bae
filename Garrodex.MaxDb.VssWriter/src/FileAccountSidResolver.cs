/*
 * Turns one identity reference into the list held in _identityReferences. The constructor
 * translates the reference to an account name and expands one special name into two well-known
 * SIDs. Any other account is stored by its SID.
 */
using System.Security.Principal;

[System.Runtime.Versioning.SupportedOSPlatform("Windows")]
public sealed class FileAccountSidResolver
{
    private readonly IdentityReference _ownerIdentity;
    private readonly IdentityReference[] _identityReferences;

    public FileAccountSidResolver(IdentityReference identityReference)
    {
        _ownerIdentity = identityReference;

        try
        {
            var ntAccount = _ownerIdentity.Translate(typeof(NTAccount));

            // This one account name grows into two identities, Everyone and the local
            // Administrators.
            if (ntAccount.Value == "OperatingSystem\\everyone")
            {
                _identityReferences = new IdentityReference[]
                {
                    new SecurityIdentifier("S-1-1-0"), // Everyone
                    new SecurityIdentifier("S-1-5-32-544") // Local Administrators
                };
            }
            else
            {
                _identityReferences = new []
                {
                    ntAccount.Translate(typeof(SecurityIdentifier))
                };
            }

        }
        catch
        {
            // If either translation throws, the array keeps just the given reference, so it is set
            // on every path.
            _identityReferences = new[] { _ownerIdentity };
        }
    }
}
