/*
 * Declares two parameterless checks, IsInstalled and IsRunning, each returning a bool.
 */
namespace Garrodex.MaxDb.Vss
{
    interface IXServerInfoProvider
    {
        bool IsInstalled();
        bool IsRunning();
    }
}
