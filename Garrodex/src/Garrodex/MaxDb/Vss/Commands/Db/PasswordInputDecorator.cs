using System;
using System.Security;

namespace Garrodex.MaxDb.Vss.Commands.Db
{
    /// <summary>
    /// Abstract base class. Handles reading of password.
    /// MaxDb does not accept all characters in password. According to meaning of
    /// characters in DBM password, this method filters characters to allowed set.
    /// </summary>
    /// <typeparam name="TCommand">The type of the command.</typeparam>
    /// <seealso cref="Garrodex.MaxDb.Vss.Commands.ConsoleCommandHandler{TCommand}" />
    abstract class PasswordInputDecorator<TCommand> : ConsoleCommandHandler<TCommand> where TCommand: ConsoleCommand
    {
        /// <summary>
        /// Reads masked input until Enter; backspace on an empty buffer is ignored.
        /// </summary>
        protected static SecureString ReadMaxDbPassword()
        {
            var password = new SecureString();
            while (true)
            {
                var key = Console.ReadKey(true);
                if (key.Key == ConsoleKey.Enter) break;
                if (key.Key == ConsoleKey.Backspace)
                {
                    if (password.Length <= 0) continue;
                    password.RemoveAt(password.Length - 1);
                    // Moves the cursor back, blanks the star and moves back again.
                    Console.Write("\b \b");
                }
                else
                {
                    
                    // Keys beyond 18 characters are dropped silently rather than rejected.
                    if (password.Length >= 18)
                    {
                        continue;
                    }

                    // Only letters, digits and # @ $ _ are kept; other keys are neither stored nor
                    // echoed.
                    if (!char.IsLetterOrDigit(key.KeyChar) && key.KeyChar != '#' && key.KeyChar != '@' &&
                        key.KeyChar != '$' && key.KeyChar != '_') continue;
                    password.AppendChar(key.KeyChar);
                    Console.Write("*");
                }
            }

            return password;
        }
    }
}
