/*
 * Lookup element that searches only the installation whose registered name equals the required
 * name attribute. A blank name logs an error and makes the base GetClientPath return null before
 * any registry access.
 */
using System.Configuration;
using Microsoft.Win32;

namespace LORSAVIA.Maxdb.Vss.Standalone
{
    public class InstallationNameDbClientLibLookupExtensionElement : RegistryBasedDbClientLibLookupExtensionElement
    {
        public const string ExtensionName = "installationName";

        [ConfigurationProperty("name", IsRequired = true)]
        public string Name
        {
            get { return (string)base["name"]; }
            set { base["name"] = value; }
        }

        protected override bool InitializeProperties()
        {
            if (!string.IsNullOrWhiteSpace(Name))
            {
                return true;
            }

            Log?.Error(ResourceStrings.fk(-1136128653));
            return false;
        }

        protected override string GetJdbcPath(string[] installationPaths, RegistryKey maxdbInstallationKey)
        {
            string foundInInstallation;
            return GetJdbcPathFromInstallationRegistry(installationPaths, maxdbInstallationKey, out foundInInstallation, Name);
        }
    }
}
