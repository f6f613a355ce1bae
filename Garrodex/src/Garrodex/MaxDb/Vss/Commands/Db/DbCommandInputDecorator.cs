/*
 * Wraps a database command handler and fills in missing login data before delegating. It asks for
 * the DBA user name, offering CONTROL as default, until one is non-blank, then reads the password
 * through the base class's ReadMaxDbPassword until it is non-empty, and only then passes the
 * command on.
 */
using System;
using System.Security;
using System.Threading.Tasks;
using Garrodex.MaxDb.Vss.Configuration;

namespace Garrodex.MaxDb.Vss.Commands.Db
{
    internal class DbCommandInputDecorator<TCommand> : PasswordInputDecorator<TCommand>
        where TCommand : DbCommand
    {
        private readonly IAsyncCommandHandler<TCommand> _handler;

        public DbCommandInputDecorator(IAsyncCommandHandler<TCommand> handler)
        {
            this._handler = handler;
        }

        public override async Task HandleAsync(TCommand command)
        {


            while (string.IsNullOrWhiteSpace(command.Username))
            {
                command.Username = ConsoleHelper.ReadInputWithDefault("CONTROL", "Enter dba username: ");
            }

            // A password taken from the "user,password" form skips this prompt; a zero-length one
            // is asked for again.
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
