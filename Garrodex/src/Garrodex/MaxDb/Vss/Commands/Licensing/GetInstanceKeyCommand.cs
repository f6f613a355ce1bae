/*
 * Command with no options beyond ConsoleCommand's, handled by GetInstanceKeyCommandHandler.
 */
namespace Garrodex.MaxDb.Vss.Commands.Licensing
{
    class GetInstanceKeyCommand : ConsoleCommand
    {
    }
}
