/*
 * Declares a contract for objects that expose a parameterless initialization step.
 */
namespace Garrodex.MVVM;

public interface IHasInitialize
{
    void Initialize();
}
