/*
 * Maps command names to factories, so each lookup builds a fresh command object and an unknown
 * name yields null. Keys compare case-sensitively, so callers pass lowercase names.
 */
using System;
using System.Collections.Generic;

namespace LORSAVIA.MaxDb.Vss.Commands
{
    interface ICommandBuilder
    {
        ConsoleCommand CreateNew(string name);

        IEnumerable<string> GetNames();
    }

    internal class CommandBuilder : Dictionary<string, Func<ConsoleCommand>>, ICommandBuilder
    {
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
    }
}
