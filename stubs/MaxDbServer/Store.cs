// Part of the MaxDB database manager stand-in: the databases' state, one JSON file each.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace MaxDbServer
{
    public class Volume
    {
        public int Number { get; set; }
        public long Size { get; set; }
        public string Type { get; set; }
        public string Path { get; set; }
    }

    public class Medium
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public string BackupType { get; set; }
    }

    public class User
    {
        public string Name { get; set; }
        public string Password { get; set; }
        public List<string> Rights { get; set; } = new List<string>();
    }

    public class HistoryEntry
    {
        public int Key { get; set; }
        public string Label { get; set; }
        public string Action { get; set; }
        public string Medium { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public int Result { get; set; }
        public string ExternalBackupId { get; set; }
    }

    /// <summary>A database as its seed gives it and as the commands change it.</summary>
    public class Database
    {
        public string Name { get; set; }
        public string Administrator { get; set; }
        public string Password { get; set; }
        public string KernelVersion { get; set; }
        public string RunDirectory { get; set; }
        public string State { get; set; } = "ONLINE";
        public bool AutoLog { get; set; }
        public List<Volume> DataVolumes { get; set; } = new List<Volume>();
        public List<Volume> LogVolumes { get; set; } = new List<Volume>();
        public List<Medium> Media { get; set; } = new List<Medium>();
        public List<User> Users { get; set; } = new List<User>();
        public List<HistoryEntry> History { get; set; } = new List<HistoryEntry>();
        public HistoryEntry RunningBackup { get; set; }
    }

    public class Store
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { WriteIndented = true };
        private readonly string _folder;

        public Store(string folder)
        {
            _folder = folder;
            Directory.CreateDirectory(folder);
        }

        /// <summary>Creates the database of a seed file unless it exists already; returns its name.</summary>
        public string Seed(string seedFile)
        {
            var database = JsonSerializer.Deserialize<Database>(File.ReadAllText(seedFile));
            lock (this)
            {
                if (Exists(database.Name)) return database.Name;
                database.Users.Add(new User { Name = database.Administrator, Password = database.Password, Rights = new List<string>(Session.AllRights) });
                Save(database);
            }
            return database.Name;
        }

        public bool Exists(string name) => File.Exists(PathOf(name));

        /// <summary>Runs a change of one database under the store's lock, and saves it.</summary>
        public T Change<T>(string name, Func<Database, T> change)
        {
            lock (this)
            {
                var database = JsonSerializer.Deserialize<Database>(File.ReadAllText(PathOf(name)));
                var result = change(database);
                Save(database);
                return result;
            }
        }

        private void Save(Database database) => File.WriteAllText(PathOf(database.Name), JsonSerializer.Serialize(database, Options));

        private string PathOf(string name) => Path.Combine(_folder, name.ToUpperInvariant() + ".json");
    }
}
