/*
 * Maps command names to factories; CreateNew builds a fresh command on each call, and returns null
 * for an unknown name, with keys matched case-sensitively.
 */
using System;
using System.Collections.Generic;

namespace Sellalor.MaxDb.Vss.Commands
{
	class CommandBuilder : Dictionary<string, Func<ConsoleCommand>>, ICommandBuilder
	{
		#region Implementation of ICommandBuilder

		public ConsoleCommand CreateNew(string name)
		{
			if (ContainsKey(name))
			{
				return this[name]();
			}
			return null;
		}

		public IEnumerable<string> GetNames()
		{
			return Keys;
		}

		#endregion
	}
}
