/*
 * Declares creating a console command by name and listing the available names.
 */
using System.Collections.Generic;

namespace Garrodex.MaxDb.Vss.Commands
{
    interface ICommandBuilder
    {
        ConsoleCommand CreateNew(string name);
        IEnumerable<string> GetNames();
    }
}
