/*
 * Prints the license service's instance key for the command's database on one line, after a label.
 */
using System;

namespace LORSAVIA.MaxDb.Vss.Commands.Licensing
{
    internal class GetInstanceKeyCommandHandler : ConsoleCommandHandler<GetInstanceKeyCommand>
    {
        private readonly ILicenseService _licenseService;
        public GetInstanceKeyCommandHandler(ILicenseService licenseService)
        {
            _licenseService = licenseService;
        }

        public override void Handle(GetInstanceKeyCommand command)
        {
            Console.Write(@"Instance Key: ");
            // An exception from the service propagates to Main, which reports the command as
            // failed.
            var instanceKey = _licenseService.GetInstanceKey(command.DatabaseName);
            Console.WriteLine(instanceKey);
        }
    }
}
