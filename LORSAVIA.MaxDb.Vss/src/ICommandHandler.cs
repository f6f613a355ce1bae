namespace LORSAVIA.MaxDb.Vss
{
    /// <summary>
    /// Represents a handler for a command of type TCommand.
    /// </summary>
    /// <typeparam name="TCommand">Command type.</typeparam>
    public interface ICommandHandler<in TCommand>
    {
        /// <summary>
        /// Handles the specified command.
        /// </summary>
        /// <param name="command">Command to be handled.</param>
        void Handle(TCommand command);
    }
}
