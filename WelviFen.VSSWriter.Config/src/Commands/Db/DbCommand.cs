using System.Security;
using CommandLineParser.Arguments;

namespace LORSAVIA.MaxDb.Vss.Commands.Db
{
    internal class DbCommand : ConsoleCommand
    {
        [ValueArgument(typeof (string), 'u', "username", Description = "User Name")]
        public string Username { get; set; }

        public SecureString Password { get; set; }

        /// <summary>
        /// "-u name,password" splits at the first comma into both values, e.g. "DBADMIN,pw" gives
        /// Username "DBADMIN" and Password "pw"; later commas stay in the password. Without a comma,
        /// Password stays null.
        /// </summary>
        protected internal override bool ParseArguments(string[] arguments)
        {
            var result = base.ParseArguments(arguments);

            if (Username == null)
            {
                return result;
            }

            if (!Username.Contains(","))
            {
                return result;
            }

            var split = Username.Split(new[] { ',' }, 2);
            Username = split[0];
            Password = new SecureString();
            var password = split[1];
            for (var i = 0; i < password.Length; i++)
            {
                Password.AppendChar(password[i]);
            }
            Password.MakeReadOnly();

            return result;
        }
    }
}
