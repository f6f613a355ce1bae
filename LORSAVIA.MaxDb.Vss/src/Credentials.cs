/*
 * Holds a user name and a password kept as a SecureString, and converts both to and from
 * UnsecureCredentialsSettings, whose password is a plain string, so the pair can be serialized.
 * Import builds a new read-only SecureString, and export copies the password out through an
 * unmanaged BSTR.
 */
using System.Runtime.InteropServices;
using System.Security;

namespace LORSAVIA.MaxDb.Vss
{
    public class Credentials
    {
        private string username;
        private SecureString password;

        public Credentials()
        {
        }

        public string Username {
            get { return username; }
            set { username = value; }
        }

        public SecureString Password {
            get { return password; }
            set { password = value; }
        }

        public UnsecureCredentialsSettings ExportedUnsecuredSettings()
        {
            var passwordAsBstr = Marshal.SecureStringToBSTR(Password);
            try {
                return new UnsecureCredentialsSettings {
                    Username = Username,
                    Password = Marshal.PtrToStringBSTR(passwordAsBstr)
                };
            } finally {
                // The BSTR is unmanaged memory holding the plain password, and freeing it in
                // finally releases it even when building the settings throws.
                Marshal.FreeBSTR(passwordAsBstr);
            }
        }

        public void ImportUnsecureSettings(UnsecureCredentialsSettings unsecureSettings)
        {
            Password = new SecureString();
            foreach (var pwdCharacter in unsecureSettings.Password) {
                Password.AppendChar(pwdCharacter);
            }
            // After MakeReadOnly, AppendChar on this instance throws, so a second import has to
            // replace the instance, as the first line of this method does.
            Password.MakeReadOnly();
            Username = unsecureSettings.Username;
        }
    }
}
