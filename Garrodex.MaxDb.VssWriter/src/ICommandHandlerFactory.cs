/*
 * Resolves an asynchronous command handler for a given command type parameter.
 */
using Garrodex.MaxDb.Vss;

internal interface ICommandHandlerFactory
{
    IAsyncCommandHandler<TCommand> GetHandler<TCommand>();
}
