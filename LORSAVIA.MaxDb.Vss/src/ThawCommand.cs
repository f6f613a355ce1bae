/*
 * Adds no members to the session command; its type alone marks a thaw.
 */
namespace LORSAVIA.MaxDb.Vss
{
    public class ThawCommand : SessionCommand
    {
    }
}
