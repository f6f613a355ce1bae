/*
 * Contravariant async handler, so a handler for a base command type also accepts derived commands.
 */
using System.Threading.Tasks;

namespace Garrodex.MaxDb.Vss
{
    public interface IAsyncCommandHandler<in TCommand>
    {
        Task HandleAsync(TCommand command);
    }
}
