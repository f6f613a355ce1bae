/*
 * Represents one backup or restore session in the session list, with bindable result, subtype and
 * timing. Key builds a new SessionKey from DbName, SessionLogType and SessionId on every read, so
 * it always reflects their current values. Setters raise extra notifications for derived values:
 * SubType also refreshes DisplayName, and EndTime also refreshes Running and Duration.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using Garrodex.MaxDb.Vss.Session;
using Garrodex.MaxDb.Vss.Session.Logging;

namespace Garrodex.Maxdb.Vss.LogViewer.Model
{
    public class SessionLogModel : ObservableObject, IEqualityComparer<SessionLogModel>
    {
        private SessionResult _result;
        private string _subType;
        private DateTime _startTime;
        private DateTime _endTime;
        private TimeSpan _duration;

        public SessionLogType SessionLogType { get; set; }

        public string DbName { get; set; }

        public Guid SessionId { get; set; }

        public SessionKey Key => new SessionKey(DbName, SessionLogType, SessionId);

        public SessionResult Result
        {
            get => _result;
            set { _result = value; RaisePropertyChanged(nameof(Result)); }
        }

        public string SubType
        {
            get => _subType;
            set { _subType = value; RaisePropertyChanged(nameof(SubType)); RaisePropertyChanged(nameof(DisplayName)); }
        }

        public string DisplayName => FormatName();

        /// <summary>
        /// Maps the log type to a label and appends the subtype in parentheses when it has text;
        /// for example, Restore with SubType "Full" gives "Restore (Full)". A log type other than
        /// Backup or Restore throws.
        /// </summary>
        private string FormatName()
        {
            var result = SessionLogType switch
            {
                SessionLogType.Backup => "Backup",
                SessionLogType.Restore => "Restore",
                _ => throw new ArgumentOutOfRangeException()
            };

            if (string.IsNullOrWhiteSpace(SubType))
                return result;

            return $"{result} ({SubType})";


        }

        public DateTime StartTime
        {
            get => _startTime;
            set { _startTime = value; RaisePropertyChanged(nameof(StartTime)); }
        }

        public DateTime EndTime
        {
            get => _endTime;
            set { _endTime = value; RaisePropertyChanged(nameof(EndTime)); RaisePropertyChanged(nameof(Running));
                RaisePropertyChanged(nameof(Duration));
            }
        }

        public TimeSpan Duration
        {
            get => _duration;
            set { _duration = value; RaisePropertyChanged(nameof(Duration)); }
        }

        /// <summary>
        /// A session counts as running while EndTime is still DateTime.MinValue, the default for an
        /// end time never set.
        /// </summary>
        public bool Running => _endTime == DateTime.MinValue;

        /// <summary>
        /// Compares by SessionId only; two nulls compare equal because both sides become null.
        /// </summary>
        public bool Equals(SessionLogModel x, SessionLogModel y)
        {
            return x?.SessionId == y?.SessionId;
        }

        public int GetHashCode(SessionLogModel obj)
        {
            return SessionId.GetHashCode();
        }
    }
}
