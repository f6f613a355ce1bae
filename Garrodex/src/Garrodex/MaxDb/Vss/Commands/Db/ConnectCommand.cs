/*
 * Holds the connect command's options on top of DbCommand's: run mode, the vsswriter password and
 * the log backup media name. Parsing decides whether ConnectCommandHandler generates the writer
 * password or uses the one given with -p, and turns a given value into a read-only SecureString.
 */
using System.Linq;
using System.Security;
using CommandLineParser.Arguments;
using Garrodex.MaxDb.Vss.Configuration;
using Garrodex.MaxDb.Vss.Primitives;

namespace Garrodex.MaxDb.Vss.Commands.Db
{
    class ConnectCommand : DbCommand
    {

        [SwitchArgument('r', false, Description = "Run mode (no service operations")]
        public bool RunMode { get; set; }

        [ValueArgument(typeof(string), 'p', "writerpass",
            Description = "Password for user vsswriter. Leave empty to query for value",
            ValueOptional = true)]
        public string WriterUserPasswordArgument { get; set; } = null;

        /// <summary>
        /// Has no argument attribute; only ParseArguments sets it, true exactly when the -p switch
        /// did not appear on the command line.
        /// </summary>
        public bool WriterUserPasswordGenerate { get; set; }

        public SecureString WriterUserPassword { get; set; } = null;

        [ValueArgument(typeof(string), 'l', "logMedia", Description = "Log backup Media name")]
        public string LogMediaName { get; set; } = null;

        protected internal override bool ParseArguments(string[] arguments)
        {
            if (!base.ParseArguments(arguments))
                return false;

            // Looks up the parsed -p argument because the property alone cannot tell an absent
            // switch from -p given with no value, which ValueOptional allows; Parsed is true only
            // in the second case.
            var pwd = Arguments.FirstOrDefault(x => x.ShortName == 'p');

            // generate strong password when argument is not provided
            if (pwd == null || !pwd.Parsed)
            {
                WriterUserPasswordGenerate = true;
                return true;

            }
            
            //writer password is given as argument
            WriterUserPasswordGenerate = false;

            // Reached for -p with a blank or missing value: generation is off and
            // WriterUserPassword stays null, and ConnectCommandHandler throws
            // InvalidOperationException for that combination.
            if (string.IsNullOrWhiteSpace(WriterUserPasswordArgument))
                return true;

            WriterUserPassword = new SecureString();
            foreach (var c in WriterUserPasswordArgument)
            {
                WriterUserPassword.AppendChar(c);
            }
            WriterUserPassword.MakeReadOnly();
            return true;
        }
    }
}
