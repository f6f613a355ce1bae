/*
 * Checks the local MaxDB environment before passing a command on, unless database validation is
 * off. It requires XServer to be installed and running, throwing ApplicationException otherwise,
 * and runs the local database lookup once so that a failing lookup stops the command before its
 * handler starts. With validation off the command goes straight to the wrapped handler.
 */
using System;
using System.ServiceProcess;
using System.Threading.Tasks;
using Garrodex.MaxDb.Dbm.Exceptions;

namespace Garrodex.MaxDb.Vss.Commands
{

    internal class PrecheckDecorator<TCommand> : ConsoleCommandHandler<TCommand>
        where TCommand : ConsoleCommand
    {
        private readonly IAsyncCommandHandler<TCommand> _handler;
       
        private readonly ILocalDatabaseLocator _dbLocator;
        private readonly IXServerInfoProvider _xServerInfoProvider;

        public PrecheckDecorator(IAsyncCommandHandler<TCommand> handler,
            ILocalDatabaseLocator dbLocator,
            IXServerInfoProvider xServerInfoProvider)
        {
            _handler = handler;
            _dbLocator = dbLocator;
            _xServerInfoProvider = xServerInfoProvider;
        }

        public override async Task HandleAsync(TCommand command)
        {

            // skip xserver check if db validation is disabled
            if (!command.NoDbValidation)
            {

                Console.Write("XServer is running: ");
                // Installation is checked before running state, so a missing installation gets its
                // own message.
                if (!_xServerInfoProvider.IsInstalled())
                    throw new ApplicationException("XServer not installed - local MaxDB Installation not found");

                if (!_xServerInfoProvider.IsRunning())
                    throw new ApplicationException("XServer not running. A running XServer is required.");


                WriteOk();
                Console.Write("lookup of local databases: ");
                // The result is discarded; only a lookup that throws matters here, and its
                // exception propagates.
                await _dbLocator.GetLocalDatabasesAsync();

                WriteOk();


            }

            await _handler.HandleAsync(command).ConfigureAwait(false);
        }

        /// <summary>
        /// Prints OK in green on standard error and restores the previous console color.
        /// </summary>
        private static void WriteOk()
        {
            var org = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.Green;
            Console.Error.WriteLine("OK");
            Console.ForegroundColor = org;
        }
    }
}
