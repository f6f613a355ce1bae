/*
 * Keeps the session list of the selected database, shown through a collection view sorted newest
 * first and grouped by log type. A CurrentDatabaseChanged message reloads the list and selects its
 * first item in view order. Each change to CurrentSession is broadcast as CurrentSessionChanged
 * for LogEntriesViewModel. DatabaseSessionsChanged notices from the watcher add, remove or refresh
 * single sessions without a full reload.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Garrodex.Maxdb.Vss.LogViewer.Model;
using Garrodex.Maxdb.Vss.LogViewer.Services;
using Garrodex.MVVM;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;

namespace Garrodex.Maxdb.Vss.LogViewer.ViewModel
{
    public class SessionListViewModel : ViewModelBase, IViewModel
    {
        private readonly IMessenger _messenger;
        private readonly ISessionReader _sessionReader;

        public const string SessionsViewPropertyName = "SessionsView";
        private ICollectionView _sessionsView;

        public const string SessionsPropertyName = "Sessions";
        private ObservableCollection<SessionLogModel> _sessions;

        public const string CurrentSessionPropertyName = "CurrentSession";
        private SessionLogModel _currentSession;

        public SessionListViewModel(IMessenger messenger, ISessionReader sessionReader)
        {
            _messenger = messenger;
            _sessionReader = sessionReader;
            Sessions = new ObservableCollection<SessionLogModel>();
        }

        public ICollectionView SessionsView
        {
            get => _sessionsView;
            set => Set(SessionsViewPropertyName, ref _sessionsView, value);
        }

        public ObservableCollection<SessionLogModel> Sessions
        {
            get => _sessions;
            set => Set(SessionsPropertyName, ref _sessions, value);
        }

        public SessionLogModel CurrentSession
        {
            get => _currentSession;
            set => Set(CurrentSessionPropertyName, ref _currentSession, value);
        }


        public void Initialize()
        {
            if (IsInDesignMode)
                return;

            // The default view wraps Sessions, so items added later appear in sorted, grouped
            // position. SessionsView is null until Initialize runs, and the handlers below rely on
            // it.
            SessionsView = CollectionViewSource.GetDefaultView(Sessions);
            SessionsView.SortDescriptions.Add(new SortDescription
            {
                PropertyName = nameof(SessionLogModel.StartTime), Direction = ListSortDirection.Descending
            });
            SessionsView.GroupDescriptions.Add(new PropertyGroupDescription(nameof(SessionLogModel.SessionLogType)));


            // Listening to its own PropertyChanged means assignments from code and from binding
            // both reach LogEntriesViewModel.
            PropertyChanged += SessionListViewModel_PropertyChanged;

            _messenger.Register<NotificationMessage<SessionChangeEvent>>(this, m =>
            {
                if (m.Notification == "DatabaseSessionsChanged")
                {
                    UpdateSessions(m.Content.ChangeType, m.Content.SessionKey);
                }
            });

            _messenger.Register<NotificationMessage<string>>(this,
                m =>
                {
                    if (m.Notification != "CurrentDatabaseChanged")
                        return;

                    Sessions.Clear();
                    foreach (var record in _sessionReader.GetSessions(m.Content))                    
                        Sessions.Add(record);
                    

                    // The selection is the first item in the view's grouped and sorted order, or
                    // null when the database has no sessions.
                    SessionsView.MoveCurrentToFirst();

                    CurrentSession = SessionsView.CurrentItem as SessionLogModel;

                });

        }

        private void SessionListViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == CurrentSessionPropertyName)
            {
                // Set raises only when the value changes, and the model has no value equality, so
                // assigning the same object again sends nothing.
                _messenger.Send(new NotificationMessage<SessionLogModel>(CurrentSession, "CurrentSessionChanged"));
            }
        }

        /// <summary>
        /// Applies one watcher notice to the list. Each branch runs on the UI dispatcher because
        /// Sessions is bound to the view.
        /// </summary>
        private void UpdateSessions(SessionChangeType changeType, SessionKey sessionKey)
        {

            switch (changeType)
            {

                case SessionChangeType.Created:
                    DispatcherHelper.UIDispatcher.Invoke(() =>
                    {
                        // Created re-reads the session by key; a null read adds nothing.
                        var session = _sessionReader.GetSession(sessionKey);
                        if (session != null)
                        {
                            Sessions.Add(session);
                        }
                    });
                    break;
                case SessionChangeType.Deleted:
                    DispatcherHelper.UIDispatcher.Invoke(() =>
                    {
                        // Deleted matches on the full key of database, type and id, without asking
                        // the reader again.
                        var session = Sessions.FirstOrDefault(x => x.Key.Equals(sessionKey));
                        if (session != null)
                        {
                            Sessions.Remove(session);
                        }

                    });
                    break;

                case SessionChangeType.Changed:

                    DispatcherHelper.UIDispatcher.Invoke(() =>
                    {
                        var newData = _sessionReader.GetSession(sessionKey);

                        if (newData == null)
                            return;

                        // Changed matches on SessionId only and copies fresh values into the
                        // listed model, so the object LogEntriesViewModel holds updates in place.
                        // A session not yet listed is added.
                        var session = Sessions.FirstOrDefault(x => x.SessionId == newData.SessionId);
                        if (session != null)
                        {
                            session.StartTime = newData.StartTime;
                            session.EndTime = newData.EndTime;
                            session.Result = newData.Result;
                            session.SubType = newData.SubType;
                            session.Duration = newData.Duration;
                        }
                        else
                        {
                            Sessions.Add(newData);
                        }

                    });
                    break;
                default:
                    // Any value outside the three enum members throws.
                    throw new ArgumentOutOfRangeException(nameof(changeType), changeType, null);
            }

        }

        public void Dispose()
        {
            Cleanup();
        }
    }
}
