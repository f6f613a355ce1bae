/*
 * Three-state flag whose zero default is Auto, followed by true and false.
 */
namespace Garrodex.MaxDb.Vss
{
    public enum AutoBoolean
    {
        Auto,
        @true,
        @false
    }
}
