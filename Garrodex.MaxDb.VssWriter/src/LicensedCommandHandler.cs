using Garrodex.MaxDb.Vss;
using Microsoft.Extensions.Logging;

internal sealed partial class LicensedCommandHandler<T>(
    WriterInstanceState instanceState,
    ILogger logger,
    IAsyncCommandHandler<T> backupHook,
    ILicenseService licenseService)
    : IAsyncCommandHandler<T>
{
}
