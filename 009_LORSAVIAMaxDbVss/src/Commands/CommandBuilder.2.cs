using System.Collections.Generic;

namespace LORSAVIA.MaxDb.Vss.Commands
{
    /// <summary>
    /// Commands are created by name; GetNames lists the names CreateNew accepts.
    /// </summary>
    interface ICommandBuilder
    {
        ConsoleCommand CreateNew(string name);

        IEnumerable<string> GetNames();
    }
    interface IConsoleCommandHandler
    {
        void Handle(ConsoleCommand command);
    }
}
