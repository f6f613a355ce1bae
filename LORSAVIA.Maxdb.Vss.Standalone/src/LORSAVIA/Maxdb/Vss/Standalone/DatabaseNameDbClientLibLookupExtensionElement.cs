/*
 * Configuration element that finds the JDBC client path by database name, taking a blank name from
 * a process-wide default. GetJdbcPath first tries an installation name formatted from the database
 * name, then the database name itself, returning null when neither matches.
 */
using System.Configuration;
using Microsoft.Win32;

namespace LORSAVIA.Maxdb.Vss.Standalone
{
    public class DatabaseNameDbClientLibLookupExtensionElement : RegistryBasedDbClientLibLookupExtensionElement
    {
        public const string ExtensionName = "dbname";

        public static string DefaultDatabaseName { get; set; }

        [ConfigurationProperty("name", IsRequired = false)]
        public string Name
        {
            get { return (string)base["name"]; }
            set { base["name"] = value; }
        }

        protected override bool InitializeProperties()
        {
            // An explicit name wins; DefaultDatabaseName is used only when the configured value is
            // blank, and a still-blank name logs an error so GetClientPath returns null.
            if (string.IsNullOrWhiteSpace(Name))
            {
                Name = DefaultDatabaseName;
            }

            if (!string.IsNullOrWhiteSpace(Name))
            {
                return true;
            }

            Log?.Error(ResourceStrings.fk(-1136128857));
            return false;
        }

        protected override string GetJdbcPath(string[] installationPaths, RegistryKey maxdbInstallationKey)
        {
            string foundInInstallation;
            var jdbcPath = GetJdbcPathFromInstallationRegistry(installationPaths, maxdbInstallationKey, out foundInInstallation, string.Format(ResourceStrings.fk(-1136128672), Name));
            if (jdbcPath != null)
            {
                return jdbcPath;
            }

            jdbcPath = GetJdbcPathFromInstallationRegistry(installationPaths, maxdbInstallationKey, out foundInInstallation, Name);
            return jdbcPath;
        }
    }
}
