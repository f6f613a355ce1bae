/*
 * Prompts for the vsswriter password in the one case that ConnectCommand parsing leaves open: -p
 * given without a value. Without -p the password is generated and no prompt appears.
 */
namespace LORSAVIA.MaxDb.Vss.Commands.Db
{
    using System;

    internal class WriterPasswordInputDecorator<TCommand> : PasswordInputDecorator<TCommand>
        where TCommand : ConnectCommand
    {
        private readonly ICommandHandler<TCommand> _handler;

        public WriterPasswordInputDecorator(ICommandHandler<TCommand> handler)
        {
            _handler = handler;
        }

        public override void Handle(TCommand command)
        {
            if (!command.WriterUserPasswordGenerate && command.WriterUserPassword == null)
            {
                Console.Write("Enter writer user password: ");
                command.WriterUserPassword = ReadMaxDbPassword();
                Console.WriteLine();
            }
            _handler.Handle(command);
        }
    }
}
