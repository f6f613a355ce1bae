/*
 * Shows the log entries of the selected session and keeps durations growing while work runs. Three
 * messages drive it. CurrentSessionChanged moves the session watch to the new session and reloads.
 * A Changed notice for the shown session also reloads. "Time has passed" adds the time since the
 * last tick or reload to an unfinished session and to each running entry. _startTime, set on
 * reload and on every tick, is the shared mark that keeps these increments adding up to wall-clock
 * time.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Garrodex.Maxdb.Vss.LogViewer.Model;
using Garrodex.Maxdb.Vss.LogViewer.Services;
using Garrodex.MVVM;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;

namespace Garrodex.Maxdb.Vss.LogViewer.ViewModel
{
    public class LogEntriesViewModel : ViewModelBase, IContentView
    {
        private readonly ILogEntriesReader _logEntriesReader;
        private readonly IMessenger _messenger;
        private readonly ISessionWatcher _sessionWatcher;
        private readonly ISessionReader _sessionReader;

        public const string SessionAssignedPropertyName = "SessionAssigned";        

        public const string SessionPropertyName = "Session";
        private SessionLogModel _session;

        public const string LogEntriesPropertyName = "LogEntries";
        private ObservableCollection<LogEntry> _logEntries;
        /// <summary>
        /// Moment of the last reload or tick; the next tick measures its increment from here.
        /// </summary>
        private DateTime _startTime;
        private DateTime _endTime;

        public LogEntriesViewModel(ILogEntriesReader logEntriesReader,
            IMessenger messenger, ISessionWatcher sessionWatcher, ISessionReader sessionReader)
        {

            _logEntriesReader = logEntriesReader;
            _messenger = messenger;
            _sessionWatcher = sessionWatcher;
            _sessionReader = sessionReader;

            // In the designer the list holds sample entries for the view to render; at run time it
            // starts empty.
            if (IsInDesignModeStatic)
            {
                _logEntries = new ObservableCollection<LogEntry>(){
                        new LogEntry(){  EntryType =  MaxDb.Vss.Session.SessionEventLogEntryType.OK, Message = "Prepare Backup", Running = true, Duration   = new TimeSpan(0,20,2,0)},
                        new LogEntry(){  EntryType =  MaxDb.Vss.Session.SessionEventLogEntryType.Information, Message = "Something happens", Running = false},
                        new LogEntry(){  EntryType =  MaxDb.Vss.Session.SessionEventLogEntryType.OK, Message = "Backup log files", Running = true, Duration=new TimeSpan(0,0,1,2)},
                        new LogEntry(){  EntryType =  MaxDb.Vss.Session.SessionEventLogEntryType.Warning, Message = "Something failed", Running = false}
                    };
            }
            else
            {
                _logEntries = new ObservableCollection<LogEntry>();                
            }
        }

        public bool SessionAssigned => _session != null;

        public SessionLogModel Session
        {
            get => _session;
            // SessionAssigned is derived from _session, so its change is raised by hand after each
            // assignment.
            set { Set(SessionPropertyName, ref _session, value);            
            RaisePropertyChanged(SessionAssignedPropertyName);
            }
        }
        public void Initialize()
        {            
            if(IsInDesignMode)
                return;            

            _messenger.Register<NotificationMessage<SessionLogModel>>(this, m =>
            {
                if (m.Notification == "CurrentSessionChanged")
                {
                    // The old key is released before the field is replaced, because afterwards
                    // only the new session's key can be reached.
                    if (_session != null)
                    {
                        _sessionWatcher.StopWatchingSession(_session.Key);
                    }

                    Session = m.Content;

                    if (_session != null)
                    {
                        _sessionWatcher.WatchSession(_session.Key);
                    }

                    // Reloading clears and refills the bound collection, so it runs on the UI
                    // dispatcher.
                    DispatcherHelper.UIDispatcher.Invoke(RefreshSessionData);
                }
            }

            );

            _messenger.Register<NotificationMessage<SessionChangeEvent>>(this, m =>
            {
                if (m.Notification == "WatchedSessionChanged")
                {
                    // Only content changes of the shown session cause a reload; Created and
                    // Deleted notices are ignored here.
                    if (m.Content.ChangeType == SessionChangeType.Changed &&
                        m.Content.SessionKey.Equals(_session.Key))
                    {
                        DispatcherHelper.UIDispatcher.Invoke(RefreshSessionData);
                    }
                }
            });

            _messenger.Register<NotificationMessage>(this,m=>
            {
                if (m.Notification == "Time has passed")
                {                    
                    DispatcherHelper.UIDispatcher.Invoke(()=>
                    {                        
                        // Each tick measures from the previous mark and then moves the mark, so
                        // every interval is added once. For example, a reload at 10:00:00 followed
                        // by ticks at 10:00:01 and 10:00:03 adds 1 s and then 2 s.
                        _endTime = DateTime.Now;                                                
                        var ticksPassedSinceLastUpdate = (_endTime - _startTime).Ticks;
                        _startTime = _endTime;

                        if (_session != null && _session.EndTime == DateTime.MinValue)
                        {                            
                            _session.Duration = _session.Duration.Add(new TimeSpan(ticksPassedSinceLastUpdate));
                        }

                        foreach (var entry in _logEntries.Where(b=>b.Running))                                                            
                            entry.Duration = entry.Duration.Add(new TimeSpan(ticksPassedSinceLastUpdate));                        

                    });

                }
            });
        }

        private void RefreshSessionData()
        {            
            // The list is cleared before the null check, so deselecting a session empties it.
            _logEntries.Clear();
            if (_session == null)
                return;

            // Taken before reading, so the first tick after this reload counts from this moment.
            _startTime = DateTime.Now;
            var session = _sessionReader.GetSession(_session.Key);
            if (session != null)
            {
                // Fresh values are copied into the existing model instead of replacing it. That
                // model is the object the session list sent, so the list shows the update too.
                _session.Result = session.Result;
                _session.EndTime = session.EndTime;                
                _session.Duration = session.Duration;
            }

            foreach (var entry in _logEntriesReader.GetLogEntries(_session.Key))            
                _logEntries.Add(entry);            
            

            // Running items get durations recomputed from the reload moment. For example, an entry
            // started at 09:58:00 shows 2 minutes for a reload at 10:00:00. Finished items keep
            // their stored durations.
            DispatcherHelper.UIDispatcher.Invoke(() =>
            {
                if (_session != null && _session.EndTime == DateTime.MinValue)
                {                    
                    _session.Duration = _startTime - _session.StartTime;
                }

                foreach (var entry in _logEntries.Where(b => b.Running))                                                    
                    entry.Duration = _startTime - entry.StartTime;                

            });

        }


        public ObservableCollection<LogEntry> LogEntries
        {
            get => _logEntries;
            set => Set(LogEntriesPropertyName, ref _logEntries, value);
        }

        public void Dispose()
        {
            if (_session != null)
            {
                _sessionWatcher.StopWatchingSession(_session.Key);
            }
            Cleanup();
        }
    }
}
