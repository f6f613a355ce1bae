// Part of the MaxDB database manager stand-in: one connection's logon and its commands.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MaxDbServer
{
    public class DbmError : Exception
    {
        public DbmError(int code, string id, string text) : base($"{code},{id}: {text}") { }
    }

    public class Session
    {
        public static readonly string[] AllRights = { "DBInfoRead", "SystemCmd", "ExecLoad", "UserMgm", "DBStart", "DBStop", "Backup", "Recovery", "InstallMgm", "LoadSysTab", "ParamCheckWrite", "ParamFull", "ParamRead", "AccessSQL", "AccessUtility", "EvtDispMgm" };

        private readonly Store _store;
        private readonly string _databaseName;
        private string _user;

        public Session(Store store, string databaseName)
        {
            _store = store;
            _databaseName = databaseName;
        }

        public string Execute(string request)
        {
            try
            {
                return "OK\n" + _store.Change(_databaseName, database => Run(database, request));
            }
            catch (DbmError error)
            {
                return "ERR\n" + error.Message;
            }
        }

        private string Run(Database db, string request)
        {
            // a value in double quotes is one word, spaces and all
            var words = System.Text.RegularExpressions.Regex.Matches(request, "\"[^\"]*\"|\\S+").Select(m => m.Value.Trim('"')).ToArray();
            var command = words.Length == 0 ? "" : words[0];
            string Arg(int i) => words.Length > i ? words[i] : throw new DbmError(-24977, "ERR_TOOFEWPARAM", "too few parameters");
            switch (command)
            {
                case "user_logon":
                    var logon = Arg(1).Split(',', 2);
                    var candidate = db.Users.FirstOrDefault(u => u.Name.Equals(logon[0], StringComparison.OrdinalIgnoreCase));
                    if (candidate == null || logon.Length < 2 || candidate.Password != logon[1])
                        throw new DbmError(-24950, "ERR_USRFAIL", "user authorization failed");
                    _user = candidate.Name;
                    return "";
                case "dbm_version":
                    return db.KernelVersion;
            }
            var user = db.Users.FirstOrDefault(u => u.Name == _user) ?? throw new DbmError(-24940, "ERR_NOTLOGGEDON", "logon required");
            void Need(string right)
            {
                if (!user.Rights.Contains(right)) throw new DbmError(-24936, "ERR_MISSRIGHT", "no server right " + right);
            }
            User Find(string name) => db.Users.FirstOrDefault(u => u.Name.Equals(name, StringComparison.OrdinalIgnoreCase)) ?? throw new DbmError(-24951, "ERR_NOUSERS", $"user {name} does not exist");
            Medium FindMedium(string name) => db.Media.FirstOrDefault(m => m.Name.Equals(name, StringComparison.OrdinalIgnoreCase)) ?? throw new DbmError(-24919, "ERR_MENOTFOUND", $"medium {name} not found");
            switch (command)
            {
                case "user_name_get":
                    return user.Name;
                case "user_create":
                    Need("UserMgm");
                    var created = Arg(1).Split(',', 2);
                    if (db.Users.Any(u => u.Name.Equals(created[0], StringComparison.OrdinalIgnoreCase)))
                        throw new DbmError(-24952, "ERR_USREXISTS", $"user {created[0]} exists");
                    db.Users.Add(new User { Name = created[0], Password = created.Length > 1 ? created[1] : "" });
                    return "";
                case "user_put":
                    Need("UserMgm");
                    var changed = Find(Arg(1));
                    foreach (var setting in words.Skip(2).Select(w => w.Split('=', 2)))
                    {
                        if (setting[0] == "PASSWORD") changed.Password = setting[1];
                        else if (setting[0] == "SERVERRIGHTS")
                            foreach (var right in setting[1].Split(','))
                            {
                                var name = right.TrimStart('+', '-');
                                if (!AllRights.Contains(name)) throw new DbmError(-24953, "ERR_INVRIGHT", "unknown right " + name);
                                changed.Rights.Remove(name);
                                if (right[0] != '-') changed.Rights.Add(name);
                            }
                        else throw new DbmError(-24954, "ERR_INVUSERPROP", "unknown property " + setting[0]);
                    }
                    return "";
                case "user_getrights":
                    var holder = Find(Arg(1));
                    return string.Join("\n", AllRights.Select(r => $"{r}  {(holder.Rights.Contains(r) ? "+" : "-")}"));
                case "user_delete":
                    Need("UserMgm");
                    db.Users.Remove(Find(Arg(1)));
                    return "";
                case "dbm_getvalue":
                    if (Arg(1) != "KERNELVERSION") throw new DbmError(-24955, "ERR_NOVALUE", "unknown value " + Arg(1));
                    return db.KernelVersion;
                case "db_state":
                    return "State\n" + db.State;
                case "db_execute":
                    Need("DBInfoRead");
                    if (request.Trim() != "db_execute select version from sys.m_database")
                        throw new DbmError(-24988, "ERR_SQL", "statement not supported");
                    return "version\n" + db.KernelVersion;
                case "info":
                    Need("DBInfoRead");
                    var volumes = Arg(1) == "data" ? db.DataVolumes : Arg(1) == "log" ? db.LogVolumes : throw new DbmError(-24956, "ERR_INFO", "unknown info " + Arg(1));
                    return string.Join("\n", volumes.Select(v => $"{Arg(1).ToUpperInvariant()} {v.Number}  {v.Size}  {v.Type}  {v.Path}"));
                case "param_directget":
                    Need("ParamRead");
                    if (Arg(1) != "RunDirectoryPath") throw new DbmError(-24957, "ERR_XPNOTFOUND", "parameter not found " + Arg(1));
                    return "RunDirectoryPath    " + db.RunDirectory;
                case "param_getvolsall":
                    Need("ParamRead");
                    return string.Join("\n", db.DataVolumes.Select(v => $"DataVolumeName{v.Number:D4}  {v.Size}  {v.Type}  {v.Path}"));
                case "param_dbname":
                    return db.Name;
                case "param_startsession":
                    Need("ParamFull");
                    return "";
                case "param_voldelete":
                    Need("ParamFull");
                    var number = int.Parse(Arg(1).Trim('\''));
                    if (db.DataVolumes.RemoveAll(v => v.Number == number) == 0) throw new DbmError(-24958, "ERR_NOVOLUME", $"data volume {number} not found");
                    return "";
                case "param_volinit":
                    Need("ParamFull");
                    var volume = new Volume { Number = int.Parse(Arg(1).Trim('\'')), Path = Arg(2), Type = Arg(3), Size = long.Parse(Arg(4)) };
                    db.DataVolumes.RemoveAll(v => v.Number == volume.Number);
                    db.DataVolumes.Add(volume);
                    return "";
                case "autolog":
                    return "AUTOSAVE IS " + (db.AutoLog ? "ON" : "OFF");
                case "auto_log_status":
                    return "AUTOSAVE LOG " + (db.AutoLog ? "(ON)" : "(OFF)");
                case "autolog_on":
                case "autolog_off":
                    Need("Backup");
                    db.AutoLog = command != "autolog_off";
                    return "";
                case "db_begin":
                    Need("Backup");
                    if (db.State != "ONLINE") throw new DbmError(-24959, "ERR_DBNORUN", "database not online");
                    return "";
                case "medium_get":
                    var found = FindMedium(Arg(1));
                    return $"{found.Name}  {found.Path}  FILE  {found.BackupType}";
                case "log_full":
                    Need("Backup");
                    return Backup(db, FindMedium(Arg(1)), "SAVE WARM", "LOG");
                case "backup_start":
                    Need("Backup");
                    var medium = FindMedium(Arg(1));
                    if (db.RunningBackup != null) throw new DbmError(-24960, "ERR_BACKUPRUNNING", "a backup is running");
                    db.RunningBackup = new HistoryEntry { Label = NextLabel(db, "DAT"), Action = "SAVE WARM", Medium = medium.Name, Start = DateTime.Now };
                    return "Label  " + db.RunningBackup.Label;
                case "backup_finish":
                    Need("Backup");
                    var running = db.RunningBackup ?? throw new DbmError(-24961, "ERR_NOBACKUP", "no backup running");
                    if (!running.Medium.Equals(Arg(1), StringComparison.OrdinalIgnoreCase)) throw new DbmError(-24962, "ERR_WRONGMEDIUM", "backup runs on " + running.Medium);
                    running.Result = Arg(2) == "AS" && Arg(3) == "FAILED" ? -1 : 0;
                    running.ExternalBackupId = Arg(2) == "ExternalBackupID" ? Arg(3) : null;
                    return Finish(db, running);
                case "backup_cancel":
                    Need("Backup");
                    var cancelled = db.RunningBackup ?? throw new DbmError(-24961, "ERR_NOBACKUP", "no backup running");
                    cancelled.Result = -2;
                    return Finish(db, cancelled);
                case "backup_history_list":
                    return string.Join("\n", db.History.OrderByDescending(h => h.Key).Select(h => $"{h.Key}|{h.Label}|{h.Action}|{h.Start:yyyy-MM-dd HH:mm:ss}|{h.End:yyyy-MM-dd HH:mm:ss}|{h.Medium}|{h.Result}|{h.ExternalBackupId}"));
                case "recover_start":
                    Need("Recovery");
                    var source = FindMedium(Arg(1));
                    if (!db.History.Any(h => h.Medium == source.Name && h.Label.StartsWith("DAT") && h.Result == 0))
                        throw new DbmError(-24963, "ERR_NOBACKUPFOUND", $"no data backup on medium {source.Name}");
                    return Backup(db, source, "RESTORE", "DAT");
                case "recover_cata":
                    Need("Recovery");
                    return "";
                default:
                    throw new DbmError(-24977, "ERR_COMMAND", "unknown command " + command);
            }
        }

        private static string NextLabel(Database db, string kind) => $"{kind}_{db.History.Count(h => h.Label.StartsWith(kind)) + 1:D9}";

        private static string Backup(Database db, Medium medium, string action, string kind)
        {
            return Finish(db, new HistoryEntry { Label = NextLabel(db, kind), Action = action, Medium = medium.Name, Start = DateTime.Now });
        }

        private static string Finish(Database db, HistoryEntry entry)
        {
            entry.Key = db.History.Count + 1;
            entry.End = DateTime.Now;
            db.History.Add(entry);
            db.RunningBackup = null;
            return $"Label  {entry.Label}\nResult  {entry.Result}";
        }
    }
}
