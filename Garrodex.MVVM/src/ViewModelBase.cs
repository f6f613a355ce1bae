/*
 * Base view model that joins the toolkit's ObservableRecipient with IViewModel, taking the
 * messenger it uses.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;

namespace Garrodex.MVVM;

public abstract class ViewModelBase : ObservableRecipient, IViewModel
{
    protected ViewModelBase(IMessenger messenger) : base(messenger)
    {
    }

    /// <summary>
    /// Forwards to the inherited IsActive, so setting it through IViewModel runs the toolkit's
    /// activation logic.
    /// </summary>
    bool IViewModel.IsActive
    {
        get => IsActive;
        set => IsActive = value;
    }
}
