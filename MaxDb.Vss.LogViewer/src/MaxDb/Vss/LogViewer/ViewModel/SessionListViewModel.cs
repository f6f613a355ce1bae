/*
 * Keeps the list of sessions for the selected database and publishes the user's choice. A
 * CurrentDatabaseChangedMessage reloads the list and selects the first session in the sorted view.
 * SessionChangedMessages add, remove or update single sessions in place. Every change of
 * CurrentSession is broadcast as a CurrentSessionChangedMessage, which LogEntriesViewModel uses to
 * load that session's entries. Collection edits are marshalled onto the WPF dispatcher.
 */
using CommunityToolkit.Mvvm.Messaging;
using Garrodex.MVVM;
using MaxDb.Vss.LogViewer.Model;
using MaxDb.Vss.LogViewer.Services;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;

// ReSharper disable once CheckNamespace

namespace MaxDb.Vss.LogViewer.ViewModel;

public class SessionListViewModel : ViewModelBase, IRecipient<CurrentDatabaseChangedMessage>, IRecipient<SessionChangedMessage>
{
    private readonly ISessionReader _sessionReader;
    private ObservableCollection<SessionLogModel> _sessions = [];
    private ICollectionView? _sessionsView;
    private SessionLogModel? _currentSession;

    public SessionListViewModel(IMessenger messenger, ISessionReader sessionReader) : base(messenger)
    {
        _sessionReader = sessionReader;
        Sessions = new ObservableCollection<SessionLogModel>();
    }

    protected override void OnActivated()
    {
        // The default view is the one a bound list control shows, so sorting newest StartTime
        // first and grouping by SessionLogType here shape what the user sees without reordering
        // Sessions itself.
        SessionsView = CollectionViewSource.GetDefaultView(Sessions);
        SessionsView.SortDescriptions.Add(new SortDescription
                                          {
                                              PropertyName = nameof(SessionLogModel.StartTime),
                                              Direction = ListSortDirection.Descending
                                          });
        SessionsView.GroupDescriptions.Add(new PropertyGroupDescription(nameof(SessionLogModel.SessionLogType)));
        PropertyChanged += SessionListViewModel_PropertyChanged;
        base.OnActivated();
    }

    private void SessionListViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(CurrentSession))
        {
            Messenger.Send(new CurrentSessionChangedMessage(CurrentSession));
        }
    }

    /// <summary>
    /// Applies one change notification: Created adds the session if the reader still finds it,
    /// Deleted removes the first entry with that key, and an unknown change type throws.
    /// </summary>
    private void UpdateSessions(SessionChangeType changeType, SessionKey sessionKey)
    {
        switch (changeType)
        {
            case SessionChangeType.Created:
                Application.Current.Dispatcher.Invoke(() =>
                {
                    var addSession = _sessionReader.GetSession(sessionKey);
                    if (addSession != null)
                    {
                        Sessions.Add(addSession);
                    }
                });
                break;
            case SessionChangeType.Deleted:
                Application.Current.Dispatcher.Invoke(() =>
                {
                    var deletedSession = Sessions.FirstOrDefault(x => x.Key.Equals(sessionKey));
                    if (deletedSession != null)
                    {
                        Sessions.Remove(deletedSession);
                    }
                });
                break;
            case SessionChangeType.Changed:
                Application.Current.Dispatcher.Invoke(() =>
                {
                    var newData = _sessionReader.GetSession(sessionKey);
                    if (newData == null)
                        return;
                    // The existing model is matched by SessionId and its fields are overwritten
                    // rather than replaced, so the same instance stays in the list and can stay
                    // selected; a session not yet listed is added instead.
                    var changedSession = Sessions.FirstOrDefault(x => x.SessionId == newData.SessionId);

                    if (changedSession != null)
                    {
                        changedSession.StartTime = newData.StartTime;
                        changedSession.EndTime = newData.EndTime;
                        changedSession.Result = newData.Result;
                        changedSession.SubType = newData.SubType;
                        changedSession.Duration = newData.Duration;
                    }
                    else
                    {
                        Sessions.Add(newData);
                    }
                });
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(changeType), changeType, null);
        }
    }

    public ICollectionView? SessionsView
    {
        get => _sessionsView;
        set => SetProperty(ref _sessionsView, value);
    }


    public ObservableCollection<SessionLogModel> Sessions
    {
        get => _sessions;
        set => SetProperty(ref _sessions, value);
    }

    public SessionLogModel? CurrentSession
    {
        get => _currentSession;
        set => SetProperty(ref _currentSession, value);
    }

    public void Receive(CurrentDatabaseChangedMessage message)
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            // The list is cleared first so no sessions of the previous database remain; null
            // entries from the reader are skipped.
            Sessions.Clear();
            foreach (var session in _sessionReader.GetSessions(message.DatabaseName))
            {
                if (session is not null)
                {
                    Sessions.Add(session);
                }
            }

            // Before activation there is no view, so nothing gets selected. Otherwise the first
            // item of the sorted, grouped view becomes current, and the PropertyChanged handler
            // then passes that selection on to the log entries view.
            if (SessionsView == null)
                return;
            SessionsView.MoveCurrentToFirst();
            CurrentSession = SessionsView.CurrentItem as SessionLogModel;
        });
    }
    
    public void Receive(SessionChangedMessage message)
    {
        UpdateSessions(message.ChangeType,message.SessionKey);
    }
}
