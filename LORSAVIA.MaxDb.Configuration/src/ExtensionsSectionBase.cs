/*
 * Exposes a named ExtensionTypeConfigurationCollection property of a section as an
 * IExtensionProvider whose GetExtensions yields the collection's items as IExtension.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using LORSAVIA.Configuration.Extensions;

namespace LORSAVIA.MaxDb.Configuration
{
	public abstract class ExtensionsSectionBase : ConfigurationSection
	{
		public IExtensionProvider GetExtensionProvider(string elementName)
		{
			if (elementName == null) throw new ArgumentNullException("elementName");
			var extensions = this[elementName] as ExtensionTypeConfigurationCollection;
			// The as-cast gives null when the named property is not an extension collection, so
			// such a name is rejected here.
			if (extensions == null) throw new ArgumentException(string.Format("Invalid extension group name {0}", elementName), "elementName");
			return new ExtensionProvider(() => extensions);
		}

		private class ExtensionProvider : IExtensionProvider
		{
			private readonly Func<ExtensionTypeConfigurationCollection> _getFunction;
			public ExtensionProvider(Func<ExtensionTypeConfigurationCollection> getFunction)
			{
				_getFunction = getFunction;
			}

			#region IExtensionProvider Members

			public IEnumerable<IExtension> GetExtensions(ContextInformation evaluationContext)
			{
				// Cast is lazy, so an item that is not an IExtension throws only when it is
				// enumerated.
				return _getFunction().Cast<IExtension>();
			}
			#endregion
		}
	}
}
