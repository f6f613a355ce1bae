/*
 * Before a recovery command runs, makes sure the database is not online and resolves the data
 * volume metadata file. One DBM session checks the state, reads the run directory and lists the
 * data volumes. The file is then searched for in turn: the -m argument, the data volume
 * directories, then the database data path. The session is disposed before the wrapped handler
 * runs, and that handler is reached only when a path was found.
 */
namespace LORSAVIA.MaxDb.Vss.Commands.Db
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Dbm;

    class RecoveryMetadataLookupDecorator<TCommand> : ConsoleCommandHandler<TCommand>
        where TCommand : TriggerRecoveryCommand
    {
        private readonly ICommandHandler<TCommand> _handler;
        private readonly IDbmSessionProviderFactory _sessionProviderFactory;
        private readonly IFileSystemService _fileSystemService;

        public RecoveryMetadataLookupDecorator(ICommandHandler<TCommand> handler, IDbmSessionProviderFactory sessionProviderFactory, IFileSystemService fileSystemService)
        {
            _handler = handler;
            _sessionProviderFactory = sessionProviderFactory;
            _fileSystemService = fileSystemService;
        }

        public override void Handle(TCommand command)
        {
            Console.Write("connecting to database ");
            using (var dbmSessionProvider = _sessionProviderFactory.CreateDbmSessionProvider(command.DatabaseName, command.Username, command.Password))
            {
                using (var session = dbmSessionProvider.GetSession())
                {
                    WriteOk();

                    Console.Write("analyzing database ");
                    CheckDatabaseState(session);
                    // The reply holds the parameter name and its value; removing the name and
                    // trimming leaves the run directory, which is used to resolve relative volume
                    // paths.
                    var runDirectory = session.SendCommand("param_directget RunDirectoryPath");
                    runDirectory = runDirectory.Replace("RunDirectoryPath", "").Trim();
                    // GetDatabaseVolumes is a lazy iterator whose DBM query runs only when it is
                    // enumerated below. Enumeration therefore has to stay inside these using
                    // blocks, and it never happens when -m already resolves.
                    var databaseVolumes = GetDatabaseVolumes(session, runDirectory);
                    WriteOk();

                    Console.Write("lookup of autorecovery metadata ");
                    if (!string.IsNullOrWhiteSpace(command.DataVolumeMetadataPath))
                    {
                        // if argument was a directory...
                        if (Directory.Exists(command.DataVolumeMetadataPath))
                        {
                            // A directory argument is replaced by its datavolume.metadata when
                            // that file exists; a directory without the file stays as it is and
                            // fails the file check below.
                            var candidate = Path.Combine(command.DataVolumeMetadataPath, "datavolume.metadata");
                            if (_fileSystemService.FileExists(candidate))
                            {
                                command.DataVolumeMetadataPath = candidate;
                            }
                        }

                        // An explicit path that is still not an existing file is an error; the
                        // other locations are not tried.
                        if (!string.IsNullOrWhiteSpace(command.DataVolumeMetadataPath) && !_fileSystemService.FileExists(command.DataVolumeMetadataPath))
                        {
                            throw new FileNotFoundException(string.Format("could not find file '{0}'", command.DataVolumeMetadataPath));
                        }
                    }

                    // No metadata path? Start going through data volumes
                    if (string.IsNullOrWhiteSpace(command.DataVolumeMetadataPath))
                    {
                        // Volumes without a path are skipped, and the loop stops at the first
                        // existing file, so later volumes are not probed.
                        var searchPaths = (from x in databaseVolumes select x.Path into path where path != null select Path.Combine(path, "datavolume.metadata")).Where(metaDataPath => _fileSystemService.FileExists(metaDataPath));
                        foreach (var searchPath in searchPaths)
                        {
                            command.DataVolumeMetadataPath = searchPath;
                            break;
                        }
                    }

                    // Still no metdata path? Check DataPath folder...
                    if (command.DataVolumeMetadataPath == null)
                    {
                        // Last resort: datavolume.metadata inside the data path that
                        // IFileSystemService reports for this database.
                        var candidate = Path.Combine(_fileSystemService.GetDataPath(command.DatabaseName), "datavolume.metadata");
                        if (_fileSystemService.FileExists(candidate))
                        {
                            command.DataVolumeMetadataPath = candidate;
                        }
                    }
                }
            }

            // Null here only when none of the three lookups found a file.
            if (command.DataVolumeMetadataPath == null)
            {
                throw new FileNotFoundException(
                    "Failed to find datavolume metadata file. Consider setting it with the option 'm'.");
            }

            WriteOk();

            _handler.Handle(command);
        }

        static void WriteOk()
        {
            var color = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.Green;
            Console.Error.WriteLine("OK");
            Console.ForegroundColor = color;
        }

        /// <summary>
        /// The label words and the surrounding newlines are removed. Any reply that still contains
        /// ONLINE stops the lookup, with the state text in the message.
        /// </summary>
        void CheckDatabaseState(IDbmSession session)
        {
            var result = session.SendCommand("db_state");
            result = result.Replace("STATE", "").Replace("State", "").Trim('\n');
            if (result.Contains("ONLINE"))
            {
                throw new InvalidOperationException("Database is in state: " + result);
            }
        }

        /// <summary>
        /// Parses the param_getvolsall DATA reply line by line. It keeps only lines that start with
        /// DataVolumeName and split into exactly four fields on pairs of whitespace characters. For
        /// example, DataVolumeName0001, 262144, F and DAT_0001, each separated by four spaces, give
        /// number 1, size 262144, type F and path DAT_0001. Fields separated by a single space do
        /// not split, and a line whose number or size fails to convert is skipped.
        /// </summary>
        internal static IEnumerable<DataVolumeInfo> GetDatabaseVolumes(IDbmSession session, string runDirectory)
        {
            var volumes = session.SendCommand("param_getvolsall DATA");
            foreach (var line in volumes.Split(new[] { '\n' }))
            {
                if (line.StartsWith("DataVolumeName"))
                {
                    var values = Regex.Split(line, "\\s\\s").Where(x => !string.IsNullOrWhiteSpace(x)).ToArray();
                    if (values.Length == 4)
                    {
                        uint volumeNumber;
                        uint volumeSize;
                        char volumeType;
                        string volumePath;
                        try
                        {
                            var rawNumber = values[0].Trim();
                            volumeNumber = Convert.ToUInt32(rawNumber.Replace("DataVolumeName", ""));
                            volumeSize = Convert.ToUInt32(values[1].Trim());
                            volumeType = values[2].Trim()[0];
                            volumePath = values[3].Trim();
                            // Relative paths are resolved against the run directory; Trim also
                            // drops a trailing carriage return left by splitting on newlines only.
                            if (!Path.IsPathRooted(volumePath))
                            {
                                volumePath = Path.Combine(runDirectory, volumePath);
                            }
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                        yield return new DataVolumeInfo { Number = volumeNumber, Size = volumeSize, Type = volumeType, Path = volumePath };
                    }
                }
            }
        }
    }
}
