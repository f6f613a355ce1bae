/*
 * Builds the root content view model when Initialize is called. If the command line gives a
 * database, log type and session id, the root is just the log entries view. Otherwise it is a
 * horizontal split of the database view and a vertical split that holds the session list and the
 * log entries.
 */
using Garrodex.MVVM;
using System;
using Garrodex.MVVM.Accessors;

namespace Garrodex.Maxdb.Vss.LogViewer.ViewModel
{
    /// <summary>
    /// Select the right content view based on command line parmeters
    /// </summary>
    public class ContentViewSelector : ViewModelAccessorBase<IContentView>, IInitializable
    {
        private readonly IViewModelFactory _factory;
        private readonly CommandLineArguments _arguments;

        public ContentViewSelector(IViewModelFactory factory, CommandLineArguments arguments)
        {
            _factory = factory;
            _arguments = arguments;
        }

        public void Initialize()
        {
            // This test matches the one in ApplicationHost.Startup, so keep the two in step.
            if (  !string.IsNullOrWhiteSpace(_arguments.DatabaseName)
               && !string.IsNullOrWhiteSpace(_arguments.LogType)
               && _arguments.SessiondId != Guid.Empty)
            {
                // The cast throws if the created view model does not implement IContentView.
                Current = (IContentView)_factory.CreateViewModel<LogEntriesViewModel>();
            }
            else
            {
                var top = new VerticalSplitViewModel();
                top.SetViews(new DefaultViewModelAccessor<IViewModel>(_factory.CreateViewModel<SessionListViewModel>()),
                             new DefaultViewModelAccessor<IViewModel>(_factory.CreateViewModel<LogEntriesViewModel>()));

                var root = new HorizontalSplitViewModel();
                root.SetViews(new DefaultViewModelAccessor<IViewModel>(_factory.CreateViewModel<DatabaseViewModel>()), 
                              new DefaultViewModelAccessor<IViewModel>(top));
                // Current is assigned only here, so it stays unset until Initialize runs.
                Current = (IContentView)root;
            }
        }
    }
}
