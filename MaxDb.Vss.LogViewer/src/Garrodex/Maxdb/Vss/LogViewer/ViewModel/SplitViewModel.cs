/*
 * Content view that holds two child view models, with horizontal and vertical subclasses that add
 * nothing to the base class. SetViews stores two accessors and then calls Initialize, which
 * attaches FirstView and SecondView to them. Calling Initialize before SetViews dereferences null
 * accessors and throws.
 */
using System.Linq.Expressions;
using Garrodex.MVVM;
using GalaSoft.MvvmLight;

namespace Garrodex.Maxdb.Vss.LogViewer.ViewModel
{
    public class HorizontalSplitViewModel : SplitViewModel
    {
        public HorizontalSplitViewModel()
        {
        }
    }

    public class VerticalSplitViewModel : SplitViewModel
    {
        public VerticalSplitViewModel()
        {
        }
    }

    public class SplitViewModel : ViewModelBase,IContentView
    {
        private IViewModelAccessor<IViewModel> _firstViewAccessor;
        private IViewModelAccessor<IViewModel> _secondViewAccessor;

        public void SetViews(IViewModelAccessor<IViewModel> firstViewAccessor, IViewModelAccessor<IViewModel> secondViewAccessor)
        {
            _firstViewAccessor = firstViewAccessor;
            _secondViewAccessor = secondViewAccessor;

            // Attaching happens only once both accessors are stored, so a single SetViews call
            // fully wires both panes.
            Initialize();

        }

        public void Initialize()
        {
            _firstViewAccessor.AttachCurrent(()=>FirstView);
            _secondViewAccessor.AttachCurrent(()=>SecondView);
        }

        public const string FirstViewPropertyName = "FirstView";
        private IViewModel _firstView;

        public IViewModel FirstView
        {
            get => _firstView;
            set => Set(FirstViewPropertyName, ref _firstView, value);
        }

        public const string SecondViewPropertyName = "SecondView";
        private IViewModel _secondView;

        public IViewModel SecondView
        {
            get => _secondView;
            set => Set(SecondViewPropertyName, ref _secondView, value);
        }

        public void Dispose()
        {
            Cleanup();
        }
    }
}
