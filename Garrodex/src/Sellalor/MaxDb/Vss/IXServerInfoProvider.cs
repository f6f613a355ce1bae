/*
 * Answers two yes-or-no checks: whether the server is installed and whether it is running.
 */
namespace Sellalor.MaxDb.Vss
{
    internal interface IXServerInfoProvider
    {
        bool IsInstalled();
        bool IsRunning();
    }
}
