/*
 * Private P/Invoke declaration of kernel32 GetConsoleWindow, which returns the console window
 * handle.
 */
using System.Runtime.InteropServices;

internal static class ConsoleWindowNative
{
    [DllImport("kernel32.dll", EntryPoint = "GetConsoleWindow", SetLastError = true)]
    private static extern nint GetConsoleWindow();
}
