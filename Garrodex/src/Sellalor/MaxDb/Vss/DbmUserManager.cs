/*
 * Drives user administration on one database through a single admin client. ConnectAsync must run
 * first, because every command method sends through the client it stores; Disconnect or a new
 * ConnectAsync disposes that client. Commands are plain text lines such as user_create, user_put
 * and user_getrights, built from the arguments. A SecureString password is decoded into an
 * unmanaged buffer, which is zeroed when freed, only while the command text is built. The class
 * also checks the server version and generates random passwords.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Sellalor.MaxDb.Dbm;

namespace Sellalor.MaxDb.Vss
{
    internal class DbmUserManager : IDbmUserManager
    {
        private readonly IDbAdminClientFactory _clientFactory;
        private IDbAdminClient _dbAdminClient;

        public DbmUserManager(IDbAdminClientFactory clientFactory)
        {
            _clientFactory = clientFactory;
        }

        public async Task ConnectAsync(string databaseName, string username, SecureString password)
        {
            // The previous client is disposed before the new one is opened.
            _dbAdminClient?.Dispose();
            _dbAdminClient = await _clientFactory.CreateDbConnectionAsync(databaseName, username, password).ConfigureAwait(false);
        }

        public void Disconnect()
        {
            _dbAdminClient?.Dispose();
            _dbAdminClient = null;
        }

        public async Task RemoveUserAsync(string username)
        {
            await _dbAdminClient.SendCommandAsync("user_delete " + username).ConfigureAwait(false);
        }

        public async Task CheckDatabaseVersionAsync()
        {
            var version = await _dbAdminClient.SendCommandAsync("dbm_version version").ConfigureAwait(false);
            // Version.Parse throws if the reply is not a dotted version. Any reply below 7.8 is
            // rejected, so 7.8.2 passes and 7.6.6 fails.
            var parsedVersion = Version.Parse(version);

            if (parsedVersion < new Version(7, 8))
                throw new InvalidOperationException(
                    $"Database Version {parsedVersion} is not supported.");
        }

        public async Task<IEnumerable<string>> GetUserRightsAsync(string username)
        {
            var rightsResult = await _dbAdminClient.SendCommandAsync("user_getrights " + username + " SERVERRIGHTS").ConfigureAwait(false);
            // Keeps only reply lines that contain '+' and takes the text before the first space,
            // so a line "Recovery + text" yields "Recovery"; blank names are dropped. The query is
            // deferred and runs again each time the result is enumerated, without resending the
            // command.
            return rightsResult
                .Split(new[] { '\n' })
                .Where(line => line.IndexOf('+') != -1)
                .Select(line => line.Split(' ').FirstOrDefault())
                .Where(rightName => !String.IsNullOrWhiteSpace(rightName));
        }

        public async Task CreateUserAsync(string username, SecureString password)
        {
            var valuePtr = IntPtr.Zero;
            try
            {
                // The password is copied to unmanaged memory, which the finally block zeroes and
                // frees whether or not the command succeeds; the text sent is "user_create
                // name,password".
                valuePtr = Marshal.SecureStringToGlobalAllocUnicode(password);
                await _dbAdminClient.SendCommandAsync($"user_create {username}," + Marshal.PtrToStringUni(valuePtr)).ConfigureAwait(false);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(valuePtr);
            }
        }

        public async Task UpdateUserAsync(string username, SecureString password = null, IEnumerable<string> serverRights = null)
        {
            var stringBuilder = new StringBuilder();

            stringBuilder.Append("user_put " + username);

            if (password != null)
            {
                // A placeholder holds the password's place while the rest of the command is built,
                // and the decoded value is swapped in at the end.
                stringBuilder.Append(" PASSWORD=[SECRET]");
            }

            if (serverRights != null)
            {

                // Rights are joined as " SERVERRIGHTS=+a,+b": for example, Backup and Recovery
                // give " SERVERRIGHTS=+Backup,+Recovery". An empty list adds nothing.
                var rights = serverRights as string[] ?? serverRights.ToArray();
                for (int i = 0; i < rights.Length; i++)
                {
                    if (i == 0)
                    {
                        stringBuilder.Append(" SERVERRIGHTS=");
                    }
                    else
                    {
                        stringBuilder.Append(",");
                    }

                    stringBuilder.Append('+');
                    stringBuilder.Append(rights[i]);
                }
            }

            if (password != null)
            {
                var valuePtr = IntPtr.Zero;
                try
                {
                    valuePtr = Marshal.SecureStringToGlobalAllocUnicode(password);
                    // PtrToStringUni returns null only for a zero pointer, and that case is turned
                    // into an exception rather than an empty password.
                    stringBuilder.Replace("[SECRET]", Marshal.PtrToStringUni(valuePtr) ?? throw new InvalidOperationException());
                }
                finally
                {
                    Marshal.ZeroFreeGlobalAllocUnicode(valuePtr);
                }
            }

            await _dbAdminClient.SendCommandAsync(stringBuilder.ToString()).ConfigureAwait(false);
        }

        /// <summary>
        /// Builds an 18-character password with a cryptographic generator. The first character
        /// comes from 26 letters plus $, @ and #, and the next 17 come from letters, digits and
        /// those symbols. The first loop runs exactly once, because one append makes the length
        /// nonzero.
        /// </summary>
        public string GenerateMaxdbPassword()
        {
            var passwordBuilder = new StringBuilder();

            // construct a password
            using (var random = RandomNumberGenerator.Create())
            {
                // 1 char letter or symbol, 17 chars letters, digits or symbols
                while (passwordBuilder.Length == 0)
                {
                    passwordBuilder.Append(GetCharacter("ABCDEFGHIJKLMNOPQRSTUVWXYZ$@#", random));
                }

                int i = 17;
                while (0 < i--)
                {
                    passwordBuilder.Append(GetCharacter("ABCDEFGHIJKLMNOPQRSTUVWXYZ1234567890$@#", random));
                }
            }

            return passwordBuilder.ToString();
        }

        private static char GetCharacter(string chars, RandomNumberGenerator random)
        {
            var bytes = new byte[4];
            // Rejection sampling: random 32-bit values at or above limit are drawn again, so that
            // every character is equally likely. For 29 characters, uint.MaxValue % 29 is 15, so
            // limit is 4294967280, a multiple of 29, and each index is reached from exactly
            // 148102320 values.
            uint limit = uint.MaxValue - uint.MaxValue % (uint)chars.Length;
            uint value;
            do
            {
                random.GetBytes(bytes);
                value = BitConverter.ToUInt32(bytes, 0);
            } while (value >= limit);

            return chars[(int)(value % (uint)chars.Length)];
        }
    }
}
