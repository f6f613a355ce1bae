/*
 * Identifies one session log by database name, log type and session id, with value equality so
 * separately built keys can be matched against watcher events or used in hash-based collections.
 */
using System;
using Garrodex.MaxDb.Vss.Session.Logging;

namespace Garrodex.Maxdb.Vss.LogViewer.Model
{
    public class SessionKey : IEquatable<SessionKey>
    {
        public string DatabaseName { get; }
        public SessionLogType SessionLogType { get; }
        public Guid SessionId { get; }

        public SessionKey(string databaseName, SessionLogType logType, Guid sessionId)
        {
            // Lowercasing makes names compare case-insensitively, so "Prod" and "prod" give equal
            // keys with equal hashes; a null name throws here.
            DatabaseName = databaseName.ToLowerInvariant();
            SessionLogType = logType;
            SessionId = sessionId;
        }

        public bool Equals(SessionKey other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;

            return DatabaseName == other.DatabaseName &&
                   SessionLogType == other.SessionLogType &&
                   SessionId.Equals(other.SessionId);

        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact type check keeps an instance of a derived type from equalling a plain
            // SessionKey.
            if (obj.GetType() != GetType()) return false;
            return Equals((SessionKey)obj);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiply-and-xor mixing wrap on overflow instead of throwing.
            unchecked
            {
                var hashCode = DatabaseName != null ? DatabaseName.GetHashCode() : 0;
                hashCode = (hashCode * 397) ^ (int)SessionLogType;
                hashCode = (hashCode * 397) ^ SessionId.GetHashCode();
                return hashCode;
            }
        }
    }
}
