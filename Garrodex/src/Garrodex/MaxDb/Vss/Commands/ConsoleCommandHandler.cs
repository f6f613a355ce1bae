/*
 * Lets a typed console command handler be called through the non-generic interface, which casts
 * the base command to the handler's own command type before handling it.
 */
using System.Threading.Tasks;

namespace Garrodex.MaxDb.Vss.Commands
{
    internal abstract class ConsoleCommandHandler<TCommand>: IAsyncCommandHandler<TCommand>, IConsoleCommandHandler
        where TCommand: ConsoleCommand
    {
        /// <summary>Handles the command</summary>
        /// <param name="command">The command.</param>
        public abstract Task HandleAsync(TCommand command);

        async Task IConsoleCommandHandler.HandleAsync(ConsoleCommand command)
        {
            // If the command is not a TCommand, the "as" cast yields null and HandleAsync receives
            // null.
            await HandleAsync(command as TCommand).ConfigureAwait(false);
        }
    }
}
