/*
 * Wraps a console command handler and writes a blank line before delegating, so each command's
 * output is set apart from earlier console text.
 */
using System;
using System.Threading.Tasks;

namespace Sellalor.MaxDb.Vss
{
    internal class FormatConsoleDecorator<TCommand> : IAsyncCommandHandler<TCommand> where TCommand : Commands.ConsoleCommand
    {
        private readonly IAsyncCommandHandler<TCommand> _handler;

        public FormatConsoleDecorator(IAsyncCommandHandler<TCommand> handler)
        {
            _handler = handler;
        }

        public Task HandleAsync(TCommand command)
        {           
            Console.WriteLine();
            return _handler.HandleAsync(command);
        }
    }
}
