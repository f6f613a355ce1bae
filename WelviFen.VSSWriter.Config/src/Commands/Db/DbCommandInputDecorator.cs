/*
 * Prompts for the dba username and password that a database command lacks, then passes the command
 * to the wrapped handler.
 */
namespace LORSAVIA.MaxDb.Vss.Commands.Db
{
    using System;

    internal class DbCommandInputDecorator<TCommand> : PasswordInputDecorator<TCommand>
        where TCommand : DbCommand
    {
        private readonly ICommandHandler<TCommand> _handler;

        public DbCommandInputDecorator(ICommandHandler<TCommand> handler)
        {
            _handler = handler;
        }

        public override void Handle(TCommand command)
        {
            // A blank username is replaced by whatever is read, even an empty line. The password
            // is asked for only when it is null, using ReadMaxDbPassword from
            // PasswordInputDecorator.
            if (string.IsNullOrWhiteSpace(command.Username))
            {
                Console.Write("Enter dba username: ");
                command.Username = Console.ReadLine();
            }

            if (command.Password == null)
            {
                Console.Write("Enter dba password: ");
                command.Password = ReadMaxDbPassword();
                Console.WriteLine();
            }

            _handler.Handle(command);
        }
    }
}
