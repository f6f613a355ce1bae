using System;
using System.Threading.Tasks;

namespace Garrodex.MaxDb.Vss.Commands.Db
{
    /// <summary>
    /// This decorator reads the password for 'vsswriter' when command flag generatePassword is false.
    /// </summary>
    /// <typeparam name="TCommand">The type of the command.</typeparam>
    /// <seealso cref="PasswordInputDecorator{TCommand}" />
    class WriterPasswordInputDecorator<TCommand> : PasswordInputDecorator<TCommand> where TCommand: ConnectCommand
    {
        private readonly IAsyncCommandHandler<TCommand> _handler;

        public WriterPasswordInputDecorator(IAsyncCommandHandler<TCommand> handler)
        {
            _handler = handler;
        }

        /// <summary>
        /// Prompts only when no password was given and generation is off, so a supplied password is
        /// never overwritten.
        /// </summary>
        public override async Task HandleAsync(TCommand command)
        {
            if (!command.WriterUserPasswordGenerate && command.WriterUserPassword == null)
            {
                Console.Write("Enter writer user password: ");
                command.WriterUserPassword = ReadMaxDbPassword();
                Console.WriteLine();
            }

            await _handler.HandleAsync(command).ConfigureAwait(false);
        }
    }
}
