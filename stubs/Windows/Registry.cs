// Stand-in for the Windows registry (Microsoft.Win32.Registry): each key is a folder under
// <WINDOWS_HOST_DIR>/registry/<hive>, its values are kept in the key's values.json. Only the
// members the built code calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using WindowsHost;

namespace Microsoft.Win32
{
    public enum RegistryHive
    {
        LocalMachine
    }

    public enum RegistryView
    {
        Default,
        Registry64
    }

    public enum RegistryValueKind
    {
        String,
        DWord
    }

    public static class Registry
    {
        public static RegistryKey LocalMachine => RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
    }

    public sealed class RegistryKey : IDisposable
    {
        private const string ValuesFile = "values.json";
        private readonly string _folder;
        private readonly bool _writable;

        private RegistryKey(string folder, bool writable)
        {
            _folder = folder;
            _writable = writable;
        }

        /// <summary>Both views of the stand-in are the same registry.</summary>
        public static RegistryKey OpenBaseKey(RegistryHive hKey, RegistryView view)
        {
            var folder = Path.Combine(HostFolder.Root, "registry", hKey.ToString());
            Directory.CreateDirectory(folder);
            return new RegistryKey(folder, true);
        }

        public RegistryKey OpenSubKey(string name) => OpenSubKey(name, false);

        public RegistryKey OpenSubKey(string name, bool writable)
        {
            var folder = SubKeyFolder(name);
            return Directory.Exists(folder) ? new RegistryKey(folder, writable) : null;
        }

        public RegistryKey CreateSubKey(string subkey)
        {
            var folder = SubKeyFolder(subkey);
            Directory.CreateDirectory(folder);
            return new RegistryKey(folder, true);
        }

        public string[] GetSubKeyNames()
        {
            return Directory.GetDirectories(_folder).Select(d => Uri.UnescapeDataString(Path.GetFileName(d))).OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToArray();
        }

        public object GetValue(string name) => GetValue(name, null);

        public object GetValue(string name, object defaultValue)
        {
            return ReadValues().TryGetValue(name ?? string.Empty, out var value) ? Convert(value) : defaultValue;
        }

        /// <summary>
        /// Windows infers a multi-string kind for a string array and a binary kind for a byte
        /// array; this stub stores every value but an int as its ToString text.
        /// </summary>
        public void SetValue(string name, object value) => SetValue(name, value, value is int ? RegistryValueKind.DWord : RegistryValueKind.String);

        public void SetValue(string name, object value, RegistryValueKind valueKind)
        {
            if (!_writable) throw new UnauthorizedAccessException("Cannot write to the registry key.");
            var values = ReadValues();
            values[name ?? string.Empty] = JsonSerializer.SerializeToElement(valueKind == RegistryValueKind.DWord ? (object)System.Convert.ToInt32(value) : value.ToString());
            File.WriteAllText(Path.Combine(_folder, ValuesFile), JsonSerializer.Serialize(values));
        }

        /// <summary>
        /// Windows throws ArgumentException when the subkey does not exist and refuses a key opened
        /// read-only; this stub then does nothing, and deletes whatever the writable flag says.
        /// </summary>
        public void DeleteSubKeyTree(string subkey)
        {
            var folder = SubKeyFolder(subkey);
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }

        public void Dispose()
        {
        }

        private string SubKeyFolder(string name)
        {
            // a key name may hold any character but the backslash, which separates keys
            var parts = name.Split('\\', StringSplitOptions.RemoveEmptyEntries);
            return parts.Aggregate(_folder, (folder, part) => Path.Combine(folder, FindExisting(folder, part)));
        }

        private static string FindExisting(string folder, string part)
        {
            var escaped = Uri.EscapeDataString(part);
            // key names are case-insensitive, as on Windows
            return Directory.Exists(folder)
                ? Directory.GetDirectories(folder).Select(Path.GetFileName).FirstOrDefault(d => string.Equals(d, escaped, StringComparison.OrdinalIgnoreCase)) ?? escaped
                : escaped;
        }

        private Dictionary<string, JsonElement> ReadValues()
        {
            var path = Path.Combine(_folder, ValuesFile);
            var values = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path)) : null;
            return new Dictionary<string, JsonElement>(values ?? new Dictionary<string, JsonElement>(), StringComparer.OrdinalIgnoreCase);
        }

        private static object Convert(JsonElement value) => value.ValueKind == JsonValueKind.Number ? value.GetInt32() : (object)value.GetString();
    }
}
