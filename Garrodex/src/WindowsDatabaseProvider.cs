/*
 * Declares an empty status-check type that the attribute restricts to Windows.
 */
using System.Runtime.Versioning;

[SupportedOSPlatform("Windows")]
internal sealed class WindowsDatabaseProvider : IStatusCheck
{
}
