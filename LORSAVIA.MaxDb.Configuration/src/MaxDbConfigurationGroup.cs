/*
 * Looks up the custom section group registered under GroupName in a loaded Configuration and casts
 * it to this type.
 */
using System;
using System.Configuration;

namespace LORSAVIA.MaxDb.Configuration
{
	public class MaxDbConfigurationGroup : ConfigurationSectionGroup
	{
		public const string GroupName = "lorsavia.maxdb";
		public static MaxDbConfigurationGroup GetSectionGroup(System.Configuration.Configuration config)
		{
			if (config == null) throw new ArgumentNullException("config");
			return (MaxDbConfigurationGroup)config.SectionGroups[GroupName];
		}
	}
}
