/*
 * Declares saving, removing and availability checks of writer credentials, each keyed by database
 * name.
 */
using System.Security;

namespace Garrodex.MaxDb.Vss
{
    interface IWriterCredentialsManager
    {
        void SaveCredentials(string databaseName, string username, SecureString password);
        void RemoveCredentials(string databaseName);
        bool IsKeyAvailable(string databaseName);
    }
}
