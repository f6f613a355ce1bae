/*
 * Command carrying only the shared options, for printing an instance key.
 */
namespace LORSAVIA.MaxDb.Vss.Commands.Licensing
{
    internal class GetInstanceKeyCommand : ConsoleCommand
    {
    }
}
