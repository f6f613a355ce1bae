/*
 * Database command for connecting the writer; -p is parsed into either a generate flag or a
 * read-only SecureString.
 */
namespace LORSAVIA.MaxDb.Vss.Commands.Db
{
    using System.Linq;
    using System.Security;
    using CommandLineParser.Arguments;

    internal class ConnectCommand : DbCommand
    {
        [SwitchArgument('r', false, Description = "Run mode (no service operations")]
        public bool RunMode { get; set; }

        [ValueArgument(typeof(string), 'p', "writerpass", Optional = true, ValueOptional = true, Description = "Password for user vsswriter. Leave empty to query for value")]
        public string WriterUserPasswordArgument { get; set; }

        public bool WriterUserPasswordGenerate { get; set; }

        public SecureString WriterUserPassword { get; set; }

        /// <summary>
        /// After base parsing succeeds there are three outcomes. Without -p,
        /// WriterUserPasswordGenerate is true. With -p and an empty or whitespace value, the flag
        /// is false and WriterUserPassword stays null, so WriterPasswordInputDecorator prompts for
        /// it. With -p and a value, the value is copied character by character into a SecureString
        /// that is then made read-only. The method returns false only when base parsing fails.
        /// </summary>
        protected internal override bool ParseArguments(string[] arguments)
        {
            if (!base.ParseArguments(arguments)) return false;

            var writerPass = Arguments.FirstOrDefault(x => x.ShortName == 'p');
            if (writerPass == null || !writerPass.Parsed)
            {
                WriterUserPasswordGenerate = true;
            }
            else
            {
                WriterUserPasswordGenerate = false;
                if (string.IsNullOrWhiteSpace(WriterUserPasswordArgument))
                {
                    return true;
                }
                WriterUserPassword = new SecureString();
                foreach (var chr in WriterUserPasswordArgument)
                {
                    WriterUserPassword.AppendChar(chr);
                }
                WriterUserPassword.MakeReadOnly();
            }
            return true;
        }
    }
}
