using System.Linq;
using LORSAVIA.Configuration.Extensions;

namespace LORSAVIA.MaxDb.Dbm.Configuration
{
    /// <summary>
    /// The client library lookups, asked in their order.
    /// </summary>
    public class DbClientLibLookupCollection : ExtensionTypeConfigurationCollection
    {
        /// <summary>
        /// The first path that a lookup finds, or null.
        /// </summary>
        public string FindClientPath()
        {
            return this.OfType<DbClientLibLookupExtensionElement>().Select(lookup => lookup.GetClientPath()).FirstOrDefault(path => path != null);
        }
    }
}
