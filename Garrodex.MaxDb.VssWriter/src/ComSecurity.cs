/*
 * Declares a source-generated P/Invoke binding to CoInitializeSecurity in ole32.dll, which sets
 * process-wide COM security.
 */
using System.Runtime.InteropServices;

internal sealed partial class ComSecurity
{
    /// <summary>
    /// The int result is an HRESULT, so callers must check it for failure.
    /// </summary>
    [LibraryImport("ole32.dll")]
    public static partial int CoInitializeSecurity(
        nint securityDescriptor,
        int authServiceCount,
        nint authServices,
        nint reserved1,
        RpcAuthnLevel authenticationLevel,
        RpcImpLevel impersonationLevel,
        nint authList,
        EoAuthnCap capabilities,
        nint reserved3);
}
