/*
 * Base for handlers that read a database password from the console without echoing it, showing one
 * asterisk for each accepted character.
 */
using System;
using System.Security;

namespace LORSAVIA.MaxDb.Vss.Commands.Db
{
    internal abstract class PasswordInputDecorator<TCommand> : ConsoleCommandHandler<TCommand> where TCommand : ConsoleCommand
    {
        /// <summary>
        /// Reads keys until Enter. Backspace drops the last character and erases its asterisk, and
        /// does nothing when no characters are held. Once 18 characters are held, every other key
        /// is skipped; before that, any key that is not a letter, a digit, '#', '@' or '$' is
        /// skipped without notice. The SecureString is returned still writable.
        /// </summary>
        protected static SecureString ReadMaxDbPassword()
        {
            var result = new SecureString();
            while (true)
            {
                var key = Console.ReadKey(true);

                if (key.Key == ConsoleKey.Enter)
                {
                    break;
                }
                
                if (key.Key == ConsoleKey.Backspace)
                {
                    if (result.Length <= 0)
                    {
                        continue;
                    }
                    result.RemoveAt(result.Length - 1);
                    Console.Write("\b \b");
                }
                else
                {
                    const int maxPasswordLength = 18;
                    if (result.Length == maxPasswordLength)
                    {
                        continue;
                    }

                    var keyChar = key.KeyChar;
                    if (!char.IsLetterOrDigit(keyChar) && (keyChar != '#' && keyChar != '@' && keyChar != '$'))
                    {
                        continue;
                    }
                    result.AppendChar(keyChar);
                    Console.Write(@"*");
                }
            }
            return result;
        }
    }
}
