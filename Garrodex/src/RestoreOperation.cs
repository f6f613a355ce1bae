/*
 * Prepares and launches a restore for a named instance. RunAsync first checks the metadata file
 * named in the request: the path is set, the file exists and is under one megabyte, and its text
 * is parsed as RestoreConfigurationData. It then waits on the instance lease through
 * ShowStatusAsync. Next it writes a fresh configuration file, carrying a new SessionId and the
 * metadata path, into the instance's data path and sets the lease count. Unattended requests end
 * there with 0. Otherwise it polls for a signal file named after the SessionId, then starts the
 * restore client with the instance name and SessionId.
 */
using System.Diagnostics;
using System.Text;
using Garrodex.MaxDb.Vss;
using Spectre.Console;

internal sealed class RestoreOperation : ComponentBase<PromptSettings>
{
    private readonly IStateStore _stateStore;
    private readonly IFileSystemService _fileSystemService;

    public RestoreOperation(IStateStore stateStore, IFileSystemService fileSystemService)
    {
        _stateStore = stateStore;
        _fileSystemService = fileSystemService;
    }

    public override async ValueTask<int> RunAsync(PromptSettings request)
    {
        // This check runs before any console output, because InstanceName names both the lease and
        // the data path used below.
        if (string.IsNullOrWhiteSpace(request.InstanceName))
        {
            throw new InvalidOperationException(LookupStrings.Get(-574875939));
        }

        AnsiConsole.Write(LookupStrings.Get(-574878876));
        await TaskRunner.WithProgress(Task.Run(async () =>
        {
            if (string.IsNullOrWhiteSpace(request.MetadataPath))
            {
                throw new InvalidOperationException(LookupStrings.Get(-574878780));
            }

            if (string.IsNullOrWhiteSpace(request.InstanceName))
            {
                throw new InvalidOperationException(LookupStrings.Get(-574875402));
            }

            if (!_fileSystemService.FileExists(request.MetadataPath))
            {
                throw new FileNotFoundException(LookupStrings.Get(-574879152) + request.MetadataPath +
                                                LookupStrings.Get(-574874509));
            }

            // The size is measured in megabytes. A size of 0.4 passes, while 1.0 or more throws
            // before the file is read.
            if (_fileSystemService.GetFileSize(request.MetadataPath, FileSizeType.Megabytes) >= 1d)
            {
                throw new InvalidOperationException(LookupStrings.Get(-574878740) + request.MetadataPath +
                                                    LookupStrings.Get(-574874509));
            }

            RestoreConfigurationData.FromJson(await _fileSystemService.ReadTextAsync(request.MetadataPath));
        }));
        Refresh();

        // ShowStatusAsync runs inside RunWithLeaseAsync for this instance, and nothing below runs
        // until it completes.
        await _stateStore.RunWithLeaseAsync(request.InstanceName,
            async () => await ShowStatusAsync(request.InstanceName));

        AnsiConsole.Write(LookupStrings.Get(-574878964));
        // Each run gets a new SessionId, which is reused in the signal file name and in the
        // restore client arguments.
        var configuration = new RestoreConfigurationData
        {
            SessionId = Guid.NewGuid(),
            DataVolumeMetadataPath = request.MetadataPath
        };

        var configurationPath = Path.Combine(_fileSystemService.GetDataPath(request.InstanceName),
            LookupStrings.Get(-574878935));
        // Any file left by an earlier run is deleted first, so the write below starts with no
        // existing file.
        if (_fileSystemService.FileExists(configurationPath))
        {
            _fileSystemService.FileDelete(configurationPath);
        }

        try
        {
            _fileSystemService.WriteAllBytes(configurationPath, Encoding.UTF8.GetBytes(configuration.ToJson()));
            _stateStore.SetLeaseCount(request.InstanceName, 128);
            Refresh();
        }
        catch
        {
            // If the write or the lease update fails, any file already written is removed before
            // the exception is rethrown.
            if (_fileSystemService.FileExists(configurationPath))
            {
                _fileSystemService.FileDelete(configurationPath);
            }

            throw;
        }

        // Unattended runs return here, without waiting for the signal file or starting the client.
        if (request.Unattended)
        {
            return 0;
        }

        AnsiConsole.Write(LookupStrings.Get(-574878526));
        await TaskRunner.WithProgress(Task.Run(async () =>
        {
            var startTime = DateTime.Now;
            var found = false;
            var dataPath = _fileSystemService.GetDataPath(request.InstanceName);
            var signalFilePath = Path.Combine(dataPath,
                $"{LookupStrings.Get(-574878798)}{configuration.SessionId}{LookupStrings.Get(-574878806)}");

            // The loop waits one second before each check and stops when the file is found or 30
            // seconds have passed, so about 30 checks run. A file seen on the last check still
            // counts.
            do
            {
                await Task.Delay(1000);
                if (_fileSystemService.FileExists(signalFilePath))
                {
                    found = true;
                }
            } while (!found && (DateTime.Now - startTime).TotalSeconds < 30d);

            if (!found)
            {
                throw new TimeoutException(LookupStrings.Get(-574878890));
            }
        }));
        Refresh();

        var restoreClientPath = _fileSystemService.GetApplicationPath(WelviFenApp.VssRestoreClient);
        // The arguments join lookup strings with the instance name and the same SessionId that was
        // written into the configuration.
        Process.Start(restoreClientPath,
            $"{LookupStrings.Get(-574878490)}{request.InstanceName}{LookupStrings.Get(-574878483)}{configuration.SessionId}{LookupStrings.Get(-574878588)}");
        return 0;
    }

    /// <summary>
    /// Returns at once if the lease can be taken immediately. Otherwise it prints a message and
    /// awaits AcquireLeaseAsync with ConnectOptions.DefaultTimeout under a progress display.
    /// </summary>
    private async ValueTask ShowStatusAsync(string instanceName)
    {
        if (_stateStore.TryAcquireLease(instanceName))
        {
            return;
        }

        AnsiConsole.Write(LookupStrings.Get(-574876380));
        await TaskRunner.WithProgress(_stateStore
            .AcquireLeaseAsync(instanceName, ConnectOptions.DefaultTimeout).AsTask());
        Refresh();
    }
}
