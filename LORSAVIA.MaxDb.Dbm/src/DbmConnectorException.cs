/*
 * Serves as the serializable base exception for connector errors, so callers can catch
 * DbmCommandException through this one type. It adds nothing beyond the standard exception
 * constructors.
 */
using System;
using System.Runtime.Serialization;

namespace LORSAVIA.MaxDb.Dbm
{
    [Serializable]
    public class DbmConnectorException : Exception
    {
        public DbmConnectorException()
        {
        }

        public DbmConnectorException(string message) : base(message)
        {
        }

        public DbmConnectorException(string message, Exception inner) : base(message, inner)
        {
        }

        protected DbmConnectorException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
