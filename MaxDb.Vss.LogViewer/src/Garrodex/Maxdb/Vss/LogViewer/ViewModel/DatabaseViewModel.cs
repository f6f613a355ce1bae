/*
 * Loads the database names into a bindable list, selects the first one, and keeps the session
 * watcher on the selected database. The view model listens to its own PropertyChanged for
 * CurrentDatabase. On each change it moves watching from the previous name to the new one and
 * broadcasts CurrentDatabaseChanged with the name, which makes SessionListViewModel reload its
 * sessions. Initialize subscribes before it makes the first selection, so that selection is
 * handled too.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Garrodex.Maxdb.Vss.LogViewer.Model;
using Garrodex.Maxdb.Vss.LogViewer.Services;
using Garrodex.MVVM;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;

namespace Garrodex.Maxdb.Vss.LogViewer.ViewModel
{
    public class DatabaseViewModel : ViewModelBase, IViewModel
    {
        private readonly IMessenger _messenger;
        private readonly ISessionReader _sessionReader;
        private readonly ISessionWatcher _sessionWatcher;

        public const string DatabasesPropertyName = "Databases";
        private ObservableCollection<string> _databases;

        public const string CurrentDatabasePropertyName = "CurrentDatabase";
        private string _currentDatabase;
        /// <summary>
        /// Name currently being watched. The empty start value makes the first selection skip the
        /// stop call.
        /// </summary>
        private string _lastDatabaseName = "";

        public DatabaseViewModel(
            IMessenger messenger, ISessionReader sessionReader, ISessionWatcher sessionWatcher)
        {
            _messenger = messenger;
            _sessionReader = sessionReader;
            _sessionWatcher = sessionWatcher;

            Databases = new ObservableCollection<string>();
        }

        public ObservableCollection<string> Databases
        {
            get => _databases;
            set => Set(DatabasesPropertyName, ref _databases, value);
        }

        public string CurrentDatabase
        {
            get => _currentDatabase;
            set => Set(CurrentDatabasePropertyName, ref _currentDatabase, value);
        }


        public void Initialize()
        {
            if(IsInDesignMode)
                return;

            foreach (var db in _sessionReader.GetDatabases())
            {
                Databases.Add(db);
            }

            // Subscribing first routes the following assignment through the handler, so the first
            // database is watched and announced. With no databases the value stays null, Set sees
            // no change and nothing is raised.
            PropertyChanged+= DatabaseViewModel_PropertyChanged;

            CurrentDatabase = Databases.FirstOrDefault();

        }

        private void DatabaseViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName != CurrentDatabasePropertyName)
                return;

            // The old database is released before the new one is watched, so switching does not
            // leave both watched by this view model.
            if (!string.IsNullOrEmpty(_lastDatabaseName))
            {
                _sessionWatcher.StopWatchingDatabase(_lastDatabaseName);
            }

            // The message goes out only when the name really differs from the last one recorded.
            if (_lastDatabaseName != CurrentDatabase)
            {
                _lastDatabaseName = CurrentDatabase;
                _messenger.Send(new NotificationMessage<string>(this,CurrentDatabase, "CurrentDatabaseChanged"));
            }

            if (!string.IsNullOrEmpty(CurrentDatabase))
            {
                _sessionWatcher.WatchDatabase(CurrentDatabase);
            }
        }

        public void Dispose()
        {
            // Releases the current database's watch on disposal; a null or empty selection has
            // nothing to release.
            if (!string.IsNullOrEmpty(CurrentDatabase))
            {
                _sessionWatcher.StopWatchingDatabase(CurrentDatabase);
            }
            Cleanup();
        }
    }
}
