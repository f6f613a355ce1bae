/*
 * Defines the minimal view model contract: one readable and writable activity flag.
 */
namespace Garrodex.MVVM;

public interface IViewModel
{
    public bool IsActive { get; set; }

}
