/*
 * Creates a writer configuration that passes the logger factory and file system service to its
 * base class and keeps the given system name.
 */
using Garrodex.MaxDb.Vss;
using Microsoft.Extensions.Logging;

internal sealed class VssWriterConfiguration : WriterConfigurationBase, IConfigurationFactory
{
    private readonly string _systemName;

    public VssWriterConfiguration(ILoggerFactory loggerFactory, IFileSystemService fileSystemService, string systemName)
        : base(loggerFactory, fileSystemService)
    {
        _systemName = systemName;
    }
}
