/*
 * Asks once, with no retry, for a license filename when LicenseFile is null, then passes the
 * command to the wrapped handler.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace Garrodex.MaxDb.Vss.Commands.Licensing
{
    /// <summary>
    /// Prompts for a license filename when none lorsavia given on the command line.
    /// </summary>
    internal class InstallLicenseInputDecorator<TCommand> : ConsoleCommandHandler<TCommand>
        where TCommand : InstallLicenseCommand
    {
        private readonly IAsyncCommandHandler<TCommand> _handler;
        public InstallLicenseInputDecorator(IAsyncCommandHandler<TCommand> handler)
        {
            this._handler = handler;
        }

        public override async Task HandleAsync(TCommand command)
        {
            if (command.LicenseFile == null)
            {
                Console.Write("Enter license filename: ");
                var input = Console.ReadLine();
                // A null from ReadLine at end of input leaves LicenseFile null for the wrapped
                // handler.
                if(input != null)
                    command.LicenseFile = new FileInfo(input);
            }

            // The wrapped handler runs whether or not a filename was obtained.
            await _handler.HandleAsync(command);
        }
    }
}
