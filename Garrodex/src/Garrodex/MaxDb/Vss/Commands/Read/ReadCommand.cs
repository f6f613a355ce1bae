/*
 * Command with no options beyond ConsoleCommand's, handled by ReadCommandHandler.
 */
namespace Garrodex.MaxDb.Vss.Commands.Read
{
    class ReadCommand : ConsoleCommand
    {
    }
}
