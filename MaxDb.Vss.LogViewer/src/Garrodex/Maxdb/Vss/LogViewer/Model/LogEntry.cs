/*
 * Holds one displayable log line of a session: its message, severity, nesting level and timing.
 * Only Duration and OperationResult raise change notifications, so only those two can update on
 * screen after the entry is shown.
 */
using System;
using GalaSoft.MvvmLight;
using Garrodex.MaxDb.Vss.Session;

namespace Garrodex.Maxdb.Vss.LogViewer.Model
{


    public class LogEntry : ObservableObject
    {
        private TimeSpan _duration;
        private SessionOperationResult _operationResult;

        public string Message { get; set; }
        /// <summary>
        /// LogEntriesViewModel recomputes Duration from StartTime on each reload for entries with
        /// Running set, and adds elapsed time to it on each tick.
        /// </summary>
        public bool Running { get; set; }
        public SessionEventLogEntryType EntryType { get; set; }

        public TimeSpan Duration
        {
            get => _duration;
            set { _duration = value; RaisePropertyChanged(nameof(Duration)); }
        }

        public SessionOperationResult OperationResult
        {
            get => _operationResult;
            set { _operationResult = value; RaisePropertyChanged(nameof(OperationResult)); }
        }

        public int Level { get; set; }

        public bool HasParent { get; set; }

        public bool HasChild { get; set; }

        public bool IsOperation { get; set; }

        public DateTime StartTime { get; set; }

    }
}
