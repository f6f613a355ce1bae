/*
 * Two concrete split view models that add nothing to SplitViewModel except passing the messenger
 * on, giving each orientation its own type.
 */
using CommunityToolkit.Mvvm.Messaging;
using Garrodex.MVVM;

namespace MaxDb.Vss.LogViewer.ViewModel;

public class VerticalSplitViewModel : SplitViewModel
{
    public VerticalSplitViewModel(IMessenger messenger) : base(messenger)
    {
    }
}

public class HorizontalSplitViewModel : SplitViewModel
{
    public HorizontalSplitViewModel(IMessenger messenger) : base(messenger)
    {
    }
}
