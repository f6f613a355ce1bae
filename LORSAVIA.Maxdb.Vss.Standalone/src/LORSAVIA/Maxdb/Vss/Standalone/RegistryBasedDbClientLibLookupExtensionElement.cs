/*
 * Base for configuration elements that find a JDBC client file through installation subkeys of a
 * fixed key under HKEY_LOCAL_MACHINE. GetClientPath validates the subclass's properties, opens
 * that key, lets the subclass search its subkeys, and retries across every installation only when
 * Fallback is AllInstallations. GetJdbcPathFromInstallationRegistry is the shared search both
 * subclasses and the fallback use.
 */
using System.Configuration;
using System.IO;
using System.Linq;
using Common.Logging;
using Microsoft.Win32;
using LORSAVIA.MaxDb.Dbm.Configuration;

namespace LORSAVIA.Maxdb.Vss.Standalone
{
    public abstract class RegistryBasedDbClientLibLookupExtensionElement : DbClientLibLookupExtensionElement
    {
        protected abstract string GetJdbcPath(string[] installationPaths, RegistryKey maxdbInstallationKey);

        protected abstract bool InitializeProperties();

        protected RegistryBasedDbClientLibLookupExtensionElement()
        {
            Fallback = DbClientLibLookupFallback.Disabled;
        }

        /// <summary>
        /// Static and shared by every element; each use is null-conditional, so leaving it unset
        /// just silences logging.
        /// </summary>
        public static ILog Log { get; set; }

        [ConfigurationProperty("fallback", IsRequired = false)]
        public DbClientLibLookupFallback Fallback
        {
            get { return (DbClientLibLookupFallback)base["fallback"]; }
            set { base["fallback"] = value; }
        }

        public override string GetClientPath()
        {
            if (!InitializeProperties())
            {
                return null;
            }

            using (var installationsKey = Registry.LocalMachine.OpenSubKey(ResourceStrings.fk(-1136130864)))
            {
                if (installationsKey == null)
                {
                    Log?.Warn(ResourceStrings.fk(-1136130940));
                    return null;
                }

                // Subkey names serve both to open each installation key and as file system
                // directories during the search.
                var installationPaths = installationsKey.GetSubKeyNames().ToArray();
                var jdbcPath = GetJdbcPath(installationPaths, installationsKey);
                if (jdbcPath != null)
                {
                    return jdbcPath;
                }

                // Any value other than AllInstallations, including undefined enum numbers, returns
                // null here.
                if (Fallback == DbClientLibLookupFallback.Disabled)
                {
                    return null;
                }

                if (Fallback != DbClientLibLookupFallback.AllInstallations)
                {
                    return null;
                }

                string foundInInstallation;
                // A null instName accepts every installation, so the first with an existing file
                // wins and is logged by its registered name.
                jdbcPath = GetJdbcPathFromInstallationRegistry(installationPaths, installationsKey, out foundInInstallation, null);
                if (jdbcPath != null)
                {
                    Log?.Info(string.Format(ResourceStrings.fk(-1136130696), foundInInstallation));
                }

                return jdbcPath;
            }
        }

        /// <summary>
        /// Walks subkeys in the given order and returns the first existing client file, setting
        /// foundInInstallation to that installation's registered name; otherwise both results are
        /// null. Example: instName X with subkeys A named Y and B named X whose file exists yields
        /// B's path and X.
        /// </summary>
        protected static string GetJdbcPathFromInstallationRegistry(string[] installationPaths, RegistryKey maxdbInstallationKey, out string foundInInstallation, string instName = null)
        {
            foreach (var installationPath in installationPaths)
            {
                using (var installationKey = maxdbInstallationKey.OpenSubKey(installationPath))
                {
                    if (installationKey == null)
                    {
                        continue;
                    }

                    var installationName = installationKey.GetValue(ResourceStrings.fk(-1136130789))?.ToString();
                    // Names compare by ordinal equality; an installation with no name value
                    // matches only when instName is null.
                    if (instName != null && installationName != instName)
                    {
                        continue;
                    }

                    Log?.Debug(string.Format(ResourceStrings.fk(-1136130592), installationName));

                    var jdbcPath = Path.Combine(installationPath, ResourceStrings.fk(-1136130595));
                    jdbcPath = jdbcPath.Replace('/', '\\');
                    if (!File.Exists(jdbcPath))
                    {
                        continue;
                    }

                    Log?.Debug(string.Format(ResourceStrings.fk(-1136130640), jdbcPath));
                    foundInInstallation = installationName;
                    return jdbcPath;
                }
            }

            foundInInstallation = null;
            return null;
        }
    }
}
