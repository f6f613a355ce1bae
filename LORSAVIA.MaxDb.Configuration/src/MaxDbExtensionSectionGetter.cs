/*
 * Adds to the section getter a shortcut that reads the section through an evaluation context and
 * asks it for the extension provider of one named element.
 */
using System;
using System.Configuration;
using LORSAVIA.Configuration.Extensions;

namespace LORSAVIA.MaxDb.Configuration
{
	public class MaxDbExtensionSectionGetter<TSection> : MaxDbConfigurationSectionGetter<TSection> where TSection : ExtensionsSectionBase
	{
		public MaxDbExtensionSectionGetter(string parentPath, string sectionName) : base(parentPath, sectionName) { }

		public IExtensionProvider ExtensionProvider(ContextInformation evaluationContext, string elementName)
		{
			if (evaluationContext == null) throw new ArgumentNullException("evaluationContext");
			return Section(evaluationContext).GetExtensionProvider(elementName);
		}
	}
}
