/*
 * Declares an asynchronous handler for the ConsoleCommand base type.
 */
using System.Threading.Tasks;

namespace Garrodex.MaxDb.Vss.Commands
{
    interface IConsoleCommandHandler
    {
        Task HandleAsync(ConsoleCommand command);
    }
}
