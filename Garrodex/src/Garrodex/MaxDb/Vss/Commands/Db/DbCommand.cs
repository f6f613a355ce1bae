/*
 * Base command for database commands that need DBM login data, adding a user name argument and a
 * password. The password has no argument of its own and can only arrive through the user name in
 * "user,password" form; otherwise it is left for DbCommandInputDecorator to prompt.
 */
using System;
using System.Linq;
using System.Security;
using CommandLineParser.Arguments;
using Garrodex.MaxDb.Dbm;
using Garrodex.MaxDb.Vss.Configuration;
using Garrodex.MaxDb.Vss.Primitives;

namespace Garrodex.MaxDb.Vss.Commands.Db
{
    internal class DbCommand : ConsoleCommand
    {
        [ValueArgument(typeof(string), 'u', "username", Description = "User Name")]
        public string Username { get; set; }

        public SecureString Password { get; set; }

        protected internal override bool ParseArguments(string[] arguments)
        {
            var result = base.ParseArguments(arguments);

            // Without a comma the Password property is left untouched, null unless something else
            // set it.
            if (Username == null)
                return result;
            if (!Username.Contains(","))
                return result;
            // Everything after the first comma is the password, so it may itself hold commas.
            // Example: "CONTROL,a,b" gives password "a,b".
            var credentials = Username.Split(new[] { ',' }, 2);
            Username = credentials[0];
            // A new read-only SecureString, so a trailing comma such as "CONTROL," yields a
            // zero-length password, which DbCommandInputDecorator treats as missing.
            Password = new SecureString();
            foreach (var c in credentials[1])
            {
                Password.AppendChar(c);
            }
            Password.MakeReadOnly();

            return result;
        }

       
    }
}
