/*
 * Creates console commands by name and lists the names it knows.
 */
using System.Collections.Generic;

namespace Sellalor.MaxDb.Vss.Commands
{
    internal interface ICommandBuilder
    {
        ConsoleCommand CreateNew(string name);
        IEnumerable<string> GetNames();
    }
}
