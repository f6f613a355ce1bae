/*
 * Manages database users with DBM commands over one stored session provider: it checks the server
 * version, creates, updates and deletes users, reads their server rights, and generates random
 * passwords. Connect must run before the session methods, and Disconnect disposes the provider.
 * Every value placed in a command passes CheckToken first.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using LORSAVIA.MaxDb.Dbm;

namespace LORSAVIA.MaxDb.Vss
{
    internal class DbmUserManager : IDbmUserManager
    {
        /// <summary>
        /// Characters that would split or reshape a DBM command: whitespace, line breaks, comma,
        /// quote, equals and plus.
        /// </summary>
        private static readonly char[] ForbiddenCommandChars = {' ', '\t', '\r', '\n', ',', '"', '=', '+'};

        private readonly IDbmSessionProviderFactory _sessionProviderFactory;

        public DbmUserManager(IDbmSessionProviderFactory sessionProviderFactory)
        {
            _sessionProviderFactory = sessionProviderFactory;
        }

        private IAuthenticatedDbmSessionProvider _sessionProvider;

        /// <summary>
        /// Disposes any earlier provider before replacing it, so reconnecting does not leave the
        /// old one undisposed.
        /// </summary>
        public void Connect(string databaseName, string username, SecureString password)
        {
            _sessionProvider?.Dispose();
            _sessionProvider = _sessionProviderFactory.CreateDbmSessionProvider(databaseName, username, password);

            // Asking for a session at once makes session creation, and any error it raises, happen
            // inside Connect and not at the first command.
            _sessionProvider.GetSession();
        }

        public void Disconnect()
        {
            _sessionProvider?.Dispose();
            _sessionProvider = null;
        }

        public void RemoveUser(string username)
        {
            var session = _sessionProvider.GetSession();
            session.SendCommand($"user_delete {CheckToken(username)}");
        }

        public void CheckDatabaseVersion()
        {
            var session = _sessionProvider.GetSession();
            // The reply must parse as a version. For example, "7.9.08" gives 7.9.8 and passes, 7.6
            // is rejected, and a reply that does not parse throws from Version.Parse.
            var version = Version.Parse(session.SendCommand("dbm_version version"));

            if (version < new Version(7, 8))
            {
                throw new InvalidOperationException($"Database Version {version} is not supported.");
            }
        }

        public System.Collections.Generic.IEnumerable<string> GetUserRights(string username)
        {
            var session = _sessionProvider.GetSession();
            // The command is sent at once, while the filtering is deferred. Only lines containing
            // '+' are kept, and each yields its first space-separated word, e.g. "Backup +" gives
            // "Backup".
            return session.SendCommand($"user_getrights {CheckToken(username)} SERVERRIGHTS")
                .Split('\n')
                .Where(line => line.IndexOf('+') != -1)
                .Select(line => line.Split(' ').FirstOrDefault())
                .Where(rightName => !string.IsNullOrWhiteSpace(rightName));
        }

        public void CreateUser(string username, SecureString password)
        {
            IntPtr passwordPtr = IntPtr.Zero;
            try
            {
                // The password exists as a plain string only while the command is formatted; the
                // finally block zeroes and frees the unmanaged copy even when sending fails.
                passwordPtr = Marshal.SecureStringToGlobalAllocUnicode(password);
                var session = _sessionProvider.GetSession();
                session.SendCommand(
                    $"user_create {CheckToken(username)},{CheckToken(Marshal.PtrToStringUni(passwordPtr))}");
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(passwordPtr);
            }
        }

        public void UpdateUser(string username, SecureString password = null, System.Collections.Generic.IEnumerable<string> serverRights = null)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"user_put {CheckToken(username)}");
            if (password != null)
            {
                // A placeholder keeps the plain password out of the builder until every right has
                // been checked and appended.
                sb.Append(" PASSWORD=[SECRET]");
            }
            // Rights A and B become " SERVERRIGHTS=+A,+B"; an empty sequence adds nothing.
            if (serverRights != null)
            {
                int index = 0;
                foreach (var right in serverRights)
                {
                    if (index++ == 0)
                    {
                        sb.Append(" SERVERRIGHTS=");
                    }
                    else
                    {
                        sb.Append(",");
                    }
                    sb.Append('+');
                    sb.Append(CheckToken(right));
                }
            }

            if (password != null)
            {
                IntPtr passwordPtr = IntPtr.Zero;
                try
                {
                    passwordPtr = Marshal.SecureStringToGlobalAllocUnicode(password);
                    sb.Replace("[SECRET]", CheckToken(Marshal.PtrToStringUni(passwordPtr)));
                }
                finally
                {
                    Marshal.ZeroFreeGlobalAllocUnicode(passwordPtr);
                }
            }

            var session = _sessionProvider.GetSession();
            session.SendCommand(sb.ToString());
        }

        //Generated Password is 18 chars long: ABCDEFGHIJKLMNOPQRSTUVWXYZ$@#ABCDEFGHIJKLMNOPQRSTUVWXYZ1234567890$@#
        public string GenerateMaxdbPassword()
        {
            var generatedPassword = new StringBuilder();
            using (var random = RandomNumberGenerator.Create())
            {
                //First char of the password has to be a letter or $,@,#
                const string ValidValues = "ABCDEFGHIJKLMNOPQRSTUVWXYZ$@#";
                // The loop body always appends, so this runs exactly once and draws from the
                // 29-character set.
                while (generatedPassword.Length == 0)
                {
                    generatedPassword.Append(ValidValues[NextIndex(random, ValidValues.Length)]);
                }

                const string AdditinalPasswordValidValues = "ABCDEFGHIJKLMNOPQRSTUVWXYZ1234567890$@#";
                // Seventeen more characters follow, drawn from a 39-character set.
                for (var i = 17; i > 0;)
                {
                    generatedPassword.Append(AdditinalPasswordValidValues[NextIndex(random, AdditinalPasswordValidValues.Length)]);
                    i--;
                }
            }

            return generatedPassword.ToString();
        }

        /// <summary>
        /// Returns an unbiased index below maxValue by redrawing values from the top of the 32-bit
        /// range, which does not divide evenly. For maxValue 29, uint.MaxValue % 29 is 15, so limit
        /// is 4294967280, which is 29 × 148102320. Each index is then equally likely, and the 16
        /// values at or above the limit are redrawn.
        /// </summary>
        private static int NextIndex(RandomNumberGenerator generator, int maxValue)
        {
            var buffer = new byte[4];
            var limit = uint.MaxValue - uint.MaxValue % (uint)maxValue;
            uint value;
            do
            {
                generator.GetBytes(buffer);
                value = BitConverter.ToUInt32(buffer, 0);
            } while (value >= limit);
            return (int)(value % (uint)maxValue);
        }

        /// <summary>
        /// Null passes through unchanged; a value containing any forbidden character throws before
        /// a command is sent.
        /// </summary>
        private static string CheckToken(string value)
        {
            if (value != null && value.IndexOfAny(ForbiddenCommandChars) >= 0)
            {
                throw new ArgumentException("Value contains characters that are not allowed in a DBM command.");
            }
            return value;
        }
    }
}
