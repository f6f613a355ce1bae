/*
 * Contract that stores a named credential made of a user name and a SecureString password.
 */
using System.Security;

internal interface ICredentialWriter
{
    void StoreCredential(string name, string userName, SecureString password);
}
