/*
 * Holds one database's name, root and version text; Version parses that text on every read.
 */
using System;

namespace Sellalor.MaxDb.Vss
{
	struct DatabaseInfo
	{
		public string DbName { get; set; }

		public string DbRoot { get; set; }

		public string VersionString { get; set; }

		public Version Version => Version.Parse(VersionString);
	}
}
