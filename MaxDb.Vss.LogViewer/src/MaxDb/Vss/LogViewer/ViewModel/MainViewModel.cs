/*
 * Holds the content view shown by the main view and, when activated, gives the view model accessor
 * a way to read that property.
 */
using System.Linq.Expressions;
using CommunityToolkit.Mvvm.Messaging;
using Garrodex.MVVM;

// ReSharper disable once CheckNamespace

namespace MaxDb.Vss.LogViewer.ViewModel;

public class MainViewModel : ViewModelBase
{
    private readonly IViewModelAccessor<IContentView> _contentViewAccessor;
    private IContentView? _contentView;


    public MainViewModel(IMessenger messenger, IViewModelAccessor<IContentView> contentViewAccessor) :
        base(messenger)
    {
        _contentViewAccessor = contentViewAccessor;
    }

    protected override void OnActivated()
    {
        // The lambda reads ContentView each time it is called, so the accessor sees later
        // assignments.
        _contentViewAccessor.AttachCurrent(() => ContentView);
        base.OnActivated();
    }

    public IContentView? ContentView {
        get => _contentView;
        set => SetProperty(ref _contentView, value);
    }
}
