/*
 * Stores and removes the writer's credentials per database, and reports whether a key is available
 * for it.
 */
using System.Security;

namespace Sellalor.MaxDb.Vss
{
    internal interface IWriterCredentialsManager
    {
        void SaveCredentials(string databaseName, string username, SecureString password);
        void RemoveCredentials(string databaseName);
        bool IsKeyAvailable(string databaseName);
    }
}
