/*
 * Builds a fixed slash-joined path from a parent group and a section name, then reads the section
 * at that path from either an evaluation context or a loaded Configuration and casts it.
 */
using System;
using System.Configuration;

namespace LORSAVIA.MaxDb.Configuration
{
	public class MaxDbConfigurationSectionGetter<TSection> where TSection : ConfigurationSection
	{
		public MaxDbConfigurationSectionGetter(string parentPath, string sectionName)
		{
			// For example, parent "lorsavia.maxdb" and section "db" give the path "lorsavia.maxdb/db".
			SectionPath = parentPath + "/" + sectionName;
			SectionName = sectionName;
		}

		public string SectionName { get; private set; }
		public string SectionPath { get; private set; }

		public TSection Section(ContextInformation evaluationContext)
		{
			if (evaluationContext == null) throw new ArgumentNullException("evaluationContext");
			// The direct cast throws InvalidCastException if the section found at the path is of
			// another type.
			return (TSection)evaluationContext.GetSection(SectionPath);
		}

		public TSection Section(System.Configuration.Configuration config)
		{
			if (config == null) throw new ArgumentNullException("config");
			return (TSection)config.GetSection(SectionPath);
		}
	}
}
