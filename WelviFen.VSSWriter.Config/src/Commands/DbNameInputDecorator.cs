using System;

namespace LORSAVIA.MaxDb.Vss.Commands
{
    internal class DbNameInputDecorator<TCommand> : ConsoleCommandHandler<TCommand> where TCommand : ConsoleCommand
    {
        private readonly ICommandHandler<TCommand> _handler;

        public DbNameInputDecorator(ICommandHandler<TCommand> handler)
        {
            _handler = handler;
        }

        /// <summary>
        /// Prompts only when the name is null or empty, repeating until it is not blank; the end of
        /// the input fails the command. The name is then uppercased, e.g. "abc" becomes "ABC".
        /// </summary>
        public override void Handle(TCommand command)
        {
            if (string.IsNullOrEmpty(command.DatabaseName))
            {
                do
                {
                    Console.Write("Enter database name: ");
                    command.DatabaseName = Console.ReadLine() ?? throw new ApplicationException("Missing database name (-d).");
                } while (string.IsNullOrWhiteSpace(command.DatabaseName));
            }
            command.DatabaseName = command.DatabaseName?.ToUpperInvariant();

            _handler.Handle(command);
        }
    }
}
