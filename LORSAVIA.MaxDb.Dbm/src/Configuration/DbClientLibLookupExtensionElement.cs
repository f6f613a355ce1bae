using System.Configuration;
using LORSAVIA.Configuration.Extensions;

namespace LORSAVIA.MaxDb.Dbm.Configuration
{
    /// <summary>
    /// A way to find the client library (sapdbc.jar), written &lt;add type="..." /&gt; in the
    /// client lookup.
    /// </summary>
    public abstract class DbClientLibLookupExtensionElement : ConfigurationElement, IExtension
    {
        /// <summary>
        /// The path of the client library, or null when this lookup finds none.
        /// </summary>
        public abstract string GetClientPath();

        protected override bool OnDeserializeUnrecognizedAttribute(string name, string value)
        {
            return name == "type" || base.OnDeserializeUnrecognizedAttribute(name, value);
        }
    }
}
