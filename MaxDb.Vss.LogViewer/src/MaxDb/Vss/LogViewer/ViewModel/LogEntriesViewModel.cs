/*
 * Shows the log entries of the selected session and keeps their durations live. A
 * CurrentSessionChangedMessage moves the session watcher to the new session and reloads
 * everything, and a SessionChangedMessage for that same session reloads it. A TimePassedMessage
 * adds the time elapsed since the last reload or tick to the session and to every running entry.
 * Each handler runs its work through the WPF dispatcher. _startTime, shared by reload and tick,
 * marks the moment durations were last brought up to date.
 */
using CommunityToolkit.Mvvm.Messaging;
using Garrodex.MaxDb.Vss.Session;
using Garrodex.MVVM;
using MaxDb.Vss.LogViewer.Model;
using MaxDb.Vss.LogViewer.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

// ReSharper disable once CheckNamespace

namespace MaxDb.Vss.LogViewer.ViewModel;

public class LogEntriesViewModel : ViewModelBase, IContentView, IRecipient<CurrentSessionChangedMessage>, IRecipient<SessionChangedMessage>, IRecipient<TimePassedMessage>
{
    private ILogEntriesReader _logEntriesReader;
    private readonly ISessionWatcher _sessionWatcher;
    private readonly ISessionReader _sessionReader;
    /// <summary>
    /// _startTime is the moment durations were last updated; _endTime holds the current tick's
    /// time.
    /// </summary>
    private DateTime _startTime, _endTime;
    private SessionLogModel? _session;
    private ObservableCollection<LogEntry> _logEntries;

    public LogEntriesViewModel(
        ILogEntriesReader logEntriesReader, IMessenger messenger, ISessionWatcher sessionWatcher, ISessionReader sessionReader) : base(messenger)
    {
        _logEntriesReader = logEntriesReader;
        _sessionWatcher = sessionWatcher;
        _sessionReader = sessionReader;
        _logEntries = new ObservableCollection<LogEntry>();
        
    }

    protected override void OnActivated()
    {
        _logEntries = new ObservableCollection<LogEntry>();
        base.OnActivated();
    }

    public bool SessionAssigned => _session != null;

    public SessionLogModel? Session
    {
        get => _session;
        set
        {
            SetProperty(ref _session, value);
            // SessionAssigned is computed from _session, so its change has to be raised by hand
            // whenever Session is set.
            OnPropertyChanged(nameof(SessionAssigned));
        }
    }

    /// <summary>
    /// Rebuilds LogEntries from the readers. It copies the stored result and end time onto the
    /// selected model and loads the entries. It then recomputes durations relative to now for a
    /// session without an end time and for entries still running.
    /// </summary>
    private void RefreshSessionData()
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            LogEntries.Clear();
                        
            if (_session == null)
                return;

            _startTime = DateTime.Now;
            var session = _sessionReader.GetSession(_session.Key);
            if (session != null)
            {
                _session.Result = session.Result;
                _session.EndTime = session.EndTime;
            }
            foreach (var logEntry in _logEntriesReader.GetLogEntries(_session.Key))
            {
                LogEntries.Add(logEntry);
            }

            // An EndTime of DateTime.MinValue marks a session that has not finished yet.
            if (_session != null && _session.EndTime == DateTime.MinValue)
            {
                _session.Duration = _startTime - _session.StartTime;
            }

            foreach (var logEntry in LogEntries.Where(b=>b.Running))
            {
                logEntry.Duration = _startTime - logEntry.StartTime;
            }
        });

    }
    
    public ObservableCollection<LogEntry> LogEntries
    {
        get => _logEntries;
        set => SetProperty(ref _logEntries, value);
    }

    /// <summary>
    /// Replaces the backing field with four fixed sample entries, bypassing the LogEntries setter.
    /// </summary>
    public void Initialize()
    {
        _logEntries = new ObservableCollection<LogEntry>()
                      {
                          new() { EntryType = SessionEventLogEntryType.StartEntry, Message = "Prepare Backup", Running = true, Duration = new TimeSpan(20, 02,0)},
                          new() { EntryType = SessionEventLogEntryType.InfoEntry, Message = "Something happens", Running = false},
                          new() { EntryType = SessionEventLogEntryType.StartEntry, Message = "Backup log files", Running = true, Duration = new TimeSpan(0,0,1,2)},
                          new() { EntryType = SessionEventLogEntryType.ErrorEntry, Message = "Something failed", Running = false}
                      };
    }

    public void Receive(CurrentSessionChangedMessage message)
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            // The previous session stops being watched before switching, so only the selected
            // session is watched.
            if(_session != null)
                _sessionWatcher.StopWatchingSession(_session.Key);

            Session = message.Session;
            if(_session != null)
                _sessionWatcher.WatchSession(_session.Key);

            RefreshSessionData();
        });
    }

    public void Receive(SessionChangedMessage message)
    {
        if (_session is null)
            return;

        // Only a Changed notification for the displayed session's key triggers a reload; Created
        // and Deleted notifications are ignored here.
        if (message is not null && message.ChangeType == SessionChangeType.Changed && message.SessionKey.Equals(_session.Key))
        {
            Application.Current.Dispatcher.Invoke(RefreshSessionData);
        }
    }

    public void Receive(TimePassedMessage message)
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            
                _endTime = DateTime.Now;
                // Example: if the last reload or tick was at 10:00:00 and this one is at 10:00:02,
                // two seconds are added to each running duration and _startTime moves to 10:00:02,
                // so no interval is counted twice.
                var ticksPassedSinceLastUpdate = (_endTime - _startTime).Ticks;
                _startTime = _endTime;
                if (_session != null)
                {
                    if (_session.EndTime == DateTime.MinValue)
                    {
                        // Still running
                        _session.Duration = _session.Duration.Add(new TimeSpan(ticksPassedSinceLastUpdate));
                    }
                }
                
                foreach (var logEntry in LogEntries.Where(b=>b.Running))
                {
                    logEntry.Duration = logEntry.Duration.Add(new TimeSpan(ticksPassedSinceLastUpdate));
                }
        });

    }
}
