/*
 * Decorates database commands by asking at the console for the dba username, offering CONTROL as
 * the default, and the dba password. It repeats each prompt until the value is non-empty, then
 * hands the command to the inner handler.
 */
using System;
using System.Threading.Tasks;

namespace Sellalor.MaxDb.Vss.Commands.Db
{
    internal class DbCommandInputDecorator<TCommand> : PasswordInputDecorator<TCommand> where TCommand : DbCommand
    {
        private readonly IAsyncCommandHandler<TCommand> _handler;

        public DbCommandInputDecorator(IAsyncCommandHandler<TCommand> handler)
        {
            _handler = handler;
        }

        public override async Task HandleAsync(TCommand command)
        {
            while (string.IsNullOrWhiteSpace(command.Username))
            {
                command.Username = ConsoleHelper.ReadInputWithDefault("CONTROL", "Enter dba username: ");
            }

            // A null or zero-length password repeats the prompt; ReadMaxDbPassword is inherited
            // from PasswordInputDecorator.
            while (command.Password == null || command.Password.Length == 0)
            {
                Console.Write("Enter dba password: ");
                command.Password = ReadMaxDbPassword();
                Console.WriteLine();
            }

            await _handler.HandleAsync(command).ConfigureAwait(false);
        }
    }
}
