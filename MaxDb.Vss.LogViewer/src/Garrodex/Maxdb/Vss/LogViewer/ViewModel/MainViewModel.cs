/*
 * Top-level view model holding the current content view; Initialize hands the IContentView
 * accessor a lambda selecting the ContentView property, linking the accessor to that property.
 */
using Garrodex.MVVM;
using GalaSoft.MvvmLight;

namespace Garrodex.Maxdb.Vss.LogViewer.ViewModel
{
    public class MainViewModel : ViewModelBase, IViewModel, IInitializable
    {
        private readonly IViewModelAccessor<IContentView> _contentViewAccessor;

        public MainViewModel(IViewModelAccessor<IContentView> contentViewAccessor)
        {
            _contentViewAccessor = contentViewAccessor;            
        }

        public void Initialize()
        {
            _contentViewAccessor.AttachCurrent(()=>ContentView);
        }

        public const string ContentViewPropertyName = "ContentView";
        private IContentView _contentView;

        public IContentView ContentView
        {
            get => _contentView;
            set => Set(ContentViewPropertyName, ref _contentView, value);
        }

        public void Dispose()
        {
            Cleanup();
        }
    }
}
