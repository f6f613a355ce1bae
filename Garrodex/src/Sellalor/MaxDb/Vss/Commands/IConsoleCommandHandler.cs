/*
 * Non-generic entry point for running a handler on any console command.
 */
using System.Threading.Tasks;

namespace Sellalor.MaxDb.Vss.Commands
{
    internal interface IConsoleCommandHandler
    {
        Task HandleAsync(ConsoleCommand command);
    }
}
