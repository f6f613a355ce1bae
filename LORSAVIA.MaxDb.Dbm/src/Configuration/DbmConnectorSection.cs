using System.Configuration;
using LORSAVIA.MaxDb.Configuration;

namespace LORSAVIA.MaxDb.Dbm.Configuration
{
    /// <summary>
    /// Section dbmConnector of the lorsavia.maxdb group: how the client library is found, and the
    /// Java home of the bridge.
    /// </summary>
    public class DbmConnectorSection : ExtensionsSectionBase
    {
        public static readonly MaxDbExtensionSectionGetter<DbmConnectorSection> Get = new MaxDbExtensionSectionGetter<DbmConnectorSection>(MaxDbConfigurationGroup.GroupName, "dbmConnector");

        [ConfigurationProperty("clientLookup")]
        public DbClientLibLookupCollection ClientLookup => (DbClientLibLookupCollection)base["clientLookup"];

        [ConfigurationProperty("javaHome")]
        public string JavaHome
        {
            get { return (string)base["javaHome"]; }
            set { base["javaHome"] = value; }
        }
    }
}
