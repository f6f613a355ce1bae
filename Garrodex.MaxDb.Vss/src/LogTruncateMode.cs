/*
 * Three truncation modes used by ILogSettings; Disabled is the zero default.
 */
namespace Garrodex.MaxDb.Vss
{
    public enum LogTruncateMode
    {
        Disabled,
        FullBackup,
        Always
    }
}
