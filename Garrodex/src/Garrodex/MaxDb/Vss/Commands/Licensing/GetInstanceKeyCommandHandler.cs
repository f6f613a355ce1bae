/*
 * Prints the license service's instance key for the command's database name on one line and
 * returns an already completed task, since nothing in it awaits.
 */
using System;
using System.Threading.Tasks;

namespace Garrodex.MaxDb.Vss.Commands.Licensing
{
    class GetInstanceKeyCommandHandler : ConsoleCommandHandler<GetInstanceKeyCommand>
    {
        private readonly ILicenseService _licenseService;

        public GetInstanceKeyCommandHandler(ILicenseService licenseService)
        {
            _licenseService = licenseService;
        }


        public override Task HandleAsync(GetInstanceKeyCommand command)
        {
            
            Console.Write("Instance Key: ");
            // The key is printed as returned, with no check for a configuration or license.
            Console.WriteLine(_licenseService.GetInstanceKey(command.DatabaseName));

            return Task.CompletedTask;
        }
    }
}
