// Stand-in support for the Windows host parts (registry, service control manager, WMI): the folder
// that holds their state. The setting WINDOWS_HOST_DIR names it; without it a folder under the
// temporary path is used.
using System;
using System.IO;

namespace WindowsHost
{
    public static class HostFolder
    {
        public const string Setting = "WINDOWS_HOST_DIR";

        public static string Root
        {
            get
            {
                var root = Environment.GetEnvironmentVariable(Setting);
                if (string.IsNullOrWhiteSpace(root)) root = Path.Combine(Path.GetTempPath(), "windows-host");
                Directory.CreateDirectory(root);
                return root;
            }
        }
    }
}
