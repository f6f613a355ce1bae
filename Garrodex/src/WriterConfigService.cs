/*
 * Partial class implementing IWriterConfigurator, built with an IFileSystemService and an
 * IConfigurationRegistry that are passed to its constructor and kept as fields.
 */
using Garrodex.MaxDb.Vss;

internal sealed partial class WriterConfigService : IWriterConfigurator
{
    private readonly IFileSystemService _fileSystemService;
    private readonly IConfigurationRegistry _configurationRegistry;

    public WriterConfigService(IFileSystemService fileSystemService, IConfigurationRegistry configurationRegistry)
    {
        _fileSystemService = fileSystemService;
        _configurationRegistry = configurationRegistry;
    }
}
