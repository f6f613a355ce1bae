/*
 * Lists the databases the session reader reports and tracks which one is selected. On activation
 * it fills the list, subscribes to its own PropertyChanged and selects the first entry. Each later
 * selection change moves the session watcher from the old database to the new one. It also
 * broadcasts a CurrentDatabaseChangedMessage so other view models can reload.
 */
using CommunityToolkit.Mvvm.Messaging;
using Garrodex.MVVM;
using MaxDb.Vss.LogViewer.Services;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;

// ReSharper disable once CheckNamespace

namespace MaxDb.Vss.LogViewer.ViewModel;

public class DatabaseViewModel : ViewModelBase
{
    private readonly ISessionReader _sessionReader;
    private readonly ISessionWatcher _sessionWatcher;
    private ObservableCollection<string> _databases = [];
    private string? _currentDatabase;
    /// <summary>
    /// Name of the database last announced; it is compared with CurrentDatabase to decide whether a
    /// change message is due.
    /// </summary>
    private string _lastDatabaseName = "";
    public DatabaseViewModel(IMessenger messenger, ISessionReader sessionReader, ISessionWatcher sessionWatcher) : base(messenger)
    {
        _sessionReader = sessionReader;
        _sessionWatcher = sessionWatcher;
        Databases = new ObservableCollection<string>();
    }

    protected override void OnActivated()
    {
        foreach (var database in _sessionReader.GetDatabases())
        {
            Databases.Add(database);
        }

        // Subscribing before the first assignment lets that initial selection start watching and
        // send the first message; if the list is empty the selection is null and no database gets
        // watched.
        PropertyChanged += DatabaseViewModel_PropertyChanged;
        CurrentDatabase = Databases.FirstOrDefault();

        base.OnActivated();
    }

    protected override void OnDeactivated()
    {
        PropertyChanged -= DatabaseViewModel_PropertyChanged;
        base.OnDeactivated();
    }

    private void DatabaseViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if(e.PropertyName != nameof(CurrentDatabase))
            return;
        
        // Example: going from A to B stops watching A, sends B, then watches B; a null selection
        // sends an empty name and watches nothing.
        if (!string.IsNullOrEmpty(_lastDatabaseName))
        {
            _sessionWatcher.StopWatchingDatabase(_lastDatabaseName);
        }
        if (_lastDatabaseName != CurrentDatabase)
        {
            _lastDatabaseName = CurrentDatabase;
            Messenger.Send(new CurrentDatabaseChangedMessage(CurrentDatabase ?? ""));
        }

        if(!string.IsNullOrEmpty(CurrentDatabase))
        {   
            _sessionWatcher.WatchDatabase(CurrentDatabase!);
        }
    }

    public ObservableCollection<string> Databases
    {
        get => _databases;
        set => SetProperty(ref _databases, value);
    }


    public string? CurrentDatabase
    {
        get => _currentDatabase;
        set => SetProperty(ref _currentDatabase, value);
    }
}
