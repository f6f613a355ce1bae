/*
 * A typed handler contract, plus a non-generic bridge so that Main can call a handler it resolved
 * by runtime type.
 */
namespace LORSAVIA.MaxDb.Vss
{
    internal interface ICommandHandler<in TCommand>
        where TCommand : Commands.ConsoleCommand
    {
        void Handle(TCommand command);
    }
}

namespace LORSAVIA.MaxDb.Vss.Commands
{
    internal interface IConsoleCommandHandler
    {
        void Handle(ConsoleCommand command);
    }

    internal abstract class ConsoleCommandHandler<TCommand> : ICommandHandler<TCommand>, IConsoleCommandHandler
        where TCommand : ConsoleCommand
    {
        public abstract void Handle(TCommand command);

        void IConsoleCommandHandler.Handle(ConsoleCommand command)
        {
            // The 'as' cast passes null to Handle when the command is not a TCommand.
            Handle(command as TCommand);
        }
    }
}
