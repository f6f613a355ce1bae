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
            var pass = new SecureString();
            while (true)
            {
                var x = Console.ReadKey(true);
                if (x.Key == ConsoleKey.Enter) break;
                if (x.Key == ConsoleKey.Backspace)
                {
                    if (pass.Length <= 0) continue;
                    pass.RemoveAt(pass.Length - 1);
                    // Moves the cursor back, blanks the star and moves back again.
                    Console.Write("\b \b");
                }
                else
                {
                    
                    // Keys beyond 18 characters are dropped silently rather than rejected.
                    if (pass.Length >= 18)
                    {
                        continue;
                    }

                    // Only letters, digits and # @ $ _ are kept; other keys are neither stored nor
                    // echoed.
                    if (!char.IsLetterOrDigit(x.KeyChar) && x.KeyChar != '#' && x.KeyChar != '@' &&
                        x.KeyChar != '$' && x.KeyChar != '_') continue;
                    pass.AppendChar(x.KeyChar);
                    Console.Write("*");
                }
            }

            return pass;
        }
    }
}
