/*
 * Wraps another handler for recovery commands and fills in the command's data volume metadata path
 * before delegating. It opens a DB admin session and fails if the database is online. It then
 * reads the run directory and the DATA volume list, and resolves datavolume.metadata in this
 * order: an explicit -m file or folder, then the folders of the data volumes, then the database's
 * data path. If nothing is found, it throws FileNotFoundException and the inner handler never
 * runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Garrodex.MaxDb.Dbm;
using Garrodex.MaxDb.Vss.Session;

namespace Garrodex.MaxDb.Vss.Commands.Db
{
    class RecoveryMetadataLookupDecorator<TCommand> : ConsoleCommandHandler<TCommand> where TCommand : TriggerRecoveryCommand
    {
        private readonly IAsyncCommandHandler<TCommand> _handler;
        private readonly IDbAdminClientFactory _dbAdminClientFactory;
        private readonly IFileSystemService _fileSystemService;

        public RecoveryMetadataLookupDecorator(IAsyncCommandHandler<TCommand> handler, IDbAdminClientFactory dbAdminClientFactory, IFileSystemService fileSystemService)
        {
            _handler = handler;

            _dbAdminClientFactory = dbAdminClientFactory;
            _fileSystemService = fileSystemService;
        }

        public override async Task HandleAsync(TCommand command)
        {
            Console.Write("connecting to database ");
            // The session is disposed at the end of this block, so it is already closed before the
            // final check and before the inner handler runs.
            using (var dbSession = await _dbAdminClientFactory.CreateDbConnectionAsync(command.DatabaseName, command.Username, command.Password).ConfigureAwait(false))
            {
                WriteOk();
                Console.Write("analyzing database ");
                // Throws InvalidOperationException for an online database before any metadata
                // lookup happens.
                await CheckDatabaseStateAsync(dbSession).ConfigureAwait(false);

                var runDirectory = await dbSession.SendCommandAsync("param_directget RunDirectoryPath").ConfigureAwait(false);
                // Strips the label and surrounding whitespace; for example, "RunDirectoryPath
                // D:\run" becomes "D:\run".
                runDirectory = runDirectory.Replace("RunDirectoryPath", "").Trim();

                // ParseDatabaseVolumes is an iterator, so the volume lines are actually parsed
                // when the LINQ query below enumerates them.
                var databaseVolumes = await GetDatabaseVolumesAsync(dbSession, runDirectory).ConfigureAwait(false);
                WriteOk();
                Console.Write("lookup of autorecovery metadata ");
                if (!string.IsNullOrWhiteSpace(command.DataVolumeMetadataPath))
                {
                    // When -m names a folder that contains datavolume.metadata, the path is
                    // replaced by that file. Otherwise the value is kept and tested as a file path
                    // on the next check.
                    if (Directory.Exists(command.DataVolumeMetadataPath))
                    {
                        var metadataFileByFolder = Path.Combine(command.DataVolumeMetadataPath, "datavolume.metadata");
                        if (_fileSystemService.FileExists(metadataFileByFolder))
                        {
                            command.DataVolumeMetadataPath = metadataFileByFolder;
                        }
                    }

                    // An explicit -m value that does not resolve to an existing file fails here;
                    // the fallbacks below are not tried.
                    if (!_fileSystemService.FileExists(command.DataVolumeMetadataPath))
                    {
                        throw new FileNotFoundException($"could not find file '{command.DataVolumeMetadataPath}'");
                    }
                }

                if (string.IsNullOrWhiteSpace(command.DataVolumeMetadataPath))
                {
                    // Takes each volume's directory, drops nulls (a root path has no directory),
                    // removes duplicates, and picks the first folder in volume order that holds
                    // datavolume.metadata.
                    var metadataPath = databaseVolumes.Select(x => Path.GetDirectoryName(x.Path))
                        .Where(path => path != null)
                        .Distinct()
                        .Select(path => Path.Combine(path, "datavolume.metadata"))
                        .FirstOrDefault(metaDataPath => _fileSystemService.FileExists(metaDataPath));

                    if (metadataPath != null)
                    {
                        command.DataVolumeMetadataPath = metadataPath;
                    }
                }

                // A blank -m value skipped the file check above, so it counts as not found here.
                if (string.IsNullOrWhiteSpace(command.DataVolumeMetadataPath))
                {
                    // Last fallback: datavolume.metadata directly under the data path of the named
                    // database.
                    var metadataFileByDataPath = Path.Combine(_fileSystemService.GetDataPath(command.DatabaseName),
                        "datavolume.metadata");
                    if (_fileSystemService.FileExists(metadataFileByDataPath))
                    {
                        command.DataVolumeMetadataPath = metadataFileByDataPath;
                    }
                }
            }

            // Runs after the session is disposed; reaching here with a blank path means none of
            // the three lookups succeeded.
            if (string.IsNullOrWhiteSpace(command.DataVolumeMetadataPath))
            {
                throw new FileNotFoundException("Failed to find datavolume metadata file. Consider setting it with the option 'm'.");
            }

            WriteOk();
            // The inner handler receives the same command object, now holding a metadata path that
            // was confirmed to exist.
            await _handler.HandleAsync(command).ConfigureAwait(false);

        }

        private static void WriteOk()
        {
            var currentColor = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.Green;
            Console.Error.WriteLine("OK");
            Console.ForegroundColor = currentColor;
        }


        /// <summary>
        /// This method checks if maxdb is currently online and will throw an exception if so.
        /// Reason is that the service will be trigger autorecovery on startup impliciding stopping the database.
        /// thus - we demand user to shutdown db.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// Thrown when the database is online.
        /// </exception>
        private async Task CheckDatabaseStateAsync(IDbAdminClient dbAdminClient)
        {
            // Example: "State\nONLINE\n" loses "State" and is then trimmed of newlines to
            // "ONLINE", which throws. Any reply text that contains ONLINE counts as online.
            var state = await dbAdminClient.SendCommandAsync("db_state").ConfigureAwait(false);
            state = state.Replace("STATE", "").Replace("State", "").Trim('\n');
            if (state.Contains("ONLINE"))
            {
                throw new InvalidOperationException("Database is in state: " + state);
            }
        }

        internal static async Task<IEnumerable<DataVolumeInfo>>  GetDatabaseVolumesAsync(
            IDbAdminClient dbAdminClient, string runDirectory)
        {
            // The raw reply is passed through unparsed; each volume line is turned into a
            // DataVolumeInfo only as the result is enumerated.
            var response = await dbAdminClient.SendCommandAsync("param_getvolsall DATA").ConfigureAwait(false);

            return ParseDatabaseVolumes(response, runDirectory);
        }


        /// <summary>
        /// Internal helper method for parsing result from Database 'param_getvolsall DATA' command.
        /// Lines that could not be properly parsed are skipped.
        /// </summary>
        /// <param name="commandResponse">Response result from DataSvr of param_getvolsall DATA command.</param>
        /// <param name="runDirectory">directory where your database is configured in: (e.x.: C:\program files\sdb\data\Databases  <- just for dev system)</param>
        internal static IEnumerable<DataVolumeInfo> ParseDatabaseVolumes(string commandResponse, string runDirectory)
        {
            var lines = commandResponse.Split('\n');
            foreach (var line in lines)
            {
                if (!line.StartsWith("DataVolumeName")) continue;
                // Splits on each pair of whitespace characters and drops blank pieces. For
                // example, "DataVolumeName0001  262144  F  DISKD0001" yields four pieces, and only
                // lines with exactly four pieces are kept.
                var values = Regex.Split(line, @"\s\s").Where(x => !string.IsNullOrWhiteSpace(x)).ToArray();
                if (values.Length != 4) continue;
                uint number;
                uint size;
                char type;
                string path;
                try
                {
                    // For the example line, number is 1 (from "0001"), size is 262144 and type is
                    // 'F'. Non-numeric text, an overflow or an empty type field throws and is
                    // caught below.
                    number = Convert.ToUInt32(values[0].Trim().Replace("DataVolumeName", ""));
                    size = Convert.ToUInt32(values[1].Trim());
                    type = values[2].Trim()[0];
                    path = values[3].Trim();
                    // A relative path such as DISKD0001 is combined with the run directory read
                    // from the database.
                    if (!Path.IsPathRooted(path))
                    {
                        // relative path, let us get absolute path
                        path = Path.Combine(runDirectory, path);
                    }
                }
                catch (Exception)
                {
                    // A malformed line is skipped silently, so the result can be shorter than the
                    // reply or empty.
                    continue;
                }

                yield return new DataVolumeInfo { Number = number, Size = size, Type = type, Path = path };
            }
        }
    }
}
