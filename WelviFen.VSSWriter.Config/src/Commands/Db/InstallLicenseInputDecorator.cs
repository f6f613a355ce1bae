using System;
using LORSAVIA.MaxDb.Vss.Commands.Licensing;

namespace LORSAVIA.MaxDb.Vss.Commands.Db
{
    /// <summary>
    /// Asks for the license file when none lorsavia given, and strips surrounding quotes such as those
    /// from pasting a path.
    /// </summary>
    internal class InstallLicenseInputDecorator<TCommand> : ConsoleCommandHandler<TCommand> where TCommand : InstallLicenseCommand
    {
        private readonly ICommandHandler<TCommand> _handler;

        public InstallLicenseInputDecorator(ICommandHandler<TCommand> handler)
        {
            _handler = handler;
        }

        public override void Handle(TCommand command)
        {
            if (string.IsNullOrWhiteSpace(command.LicenseFile))
            {
                Console.Write("Enter license filename: ");
                command.LicenseFile = Console.ReadLine();
                // ReadLine returns null at the end of input, and the null is passed on unchanged.
                if (command.LicenseFile != null) command.LicenseFile = command.LicenseFile.Trim('"');
            }

            _handler.Handle(command);
        }
    }
}
