using System;
using System.Reflection;
using System.Threading.Tasks;
using CommandLineParser.Exceptions;

namespace Sellalor.MaxDb.Vss.Commands
{
    /// <summary>
    /// Base for handlers: checks the command type, sets exit code 0 on success unless the handler set
    /// one, and shows usage after a missing argument.
    /// </summary>
    internal abstract class ConsoleCommandHandler<TCommand> : IConsoleCommandHandler, IAsyncCommandHandler<TCommand> where TCommand : ConsoleCommand
    {
        public async Task HandleAsync(ConsoleCommand command)
        {
            if (!(command is TCommand cmd))
            {
                throw new ArgumentException(nameof(command));
            }

            try
            {
                await HandleAsync(cmd).ConfigureAwait(false);
                // An exit code the handler set, such as -1, is kept; an unset one becomes 0.
                if (cmd.ExitCode == int.MinValue)
                {
                    cmd.ExitCode = 0;
                }
                return;
            }
            catch (MissingArgumentException x)
            {
                var savedColor = Console.ForegroundColor;
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("missing argument '" + x.Message + "'");
                Console.ForegroundColor = savedColor;
            }
            finally
            {
                // int.MinValue seems to mark an unset exit code; it becomes -1 when the handler
                // threw or did not finish.
                if (command.ExitCode == int.MinValue)
                {
                    command.ExitCode = -1;
                }
            }

            // Reached only after MissingArgumentException; other exceptions pass through without
            // usage output.
            var attr = typeof(TCommand).GetCustomAttribute<CommandAttribute>(true);
            Program.WriteUsageTo(Console.Out, attr);
        }

        public abstract Task HandleAsync(TCommand command);
    }
}
