/*
 * Command carrying only the shared options, for printing a stored configuration.
 */
namespace LORSAVIA.MaxDb.Vss.Commands.Read
{
    internal class ReadCommand : ConsoleCommand
    {
    }
}
