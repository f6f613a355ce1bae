/*
 * Per-database writer credentials; ConnectCommandHandler removes them, then polls IsKeyAvailable
 * before saving new ones.
 */
namespace LORSAVIA.MaxDb.Vss
{
    using System.Security;

    internal interface IWriterCredentialsManager
    {
        void SaveCredentials(string databaseName, string username, SecureString password);

        void RemoveCredentials(string databaseName);

        bool IsKeyAvailable(string databaseName);
    }
}
