/*
 * Represents a failed DBM command as a DbmConnectorException subtype that carries a numeric error
 * code and a textual error id. The two values are either set directly or copied from the
 * lowercase-namespace DbmCommandException.
 */
using System;
using System.Runtime.Serialization;

namespace LORSAVIA.MaxDb.Dbm
{
    [Serializable]
    public class DbmCommandException : DbmConnectorException
    {
        public int ErrorCode { get; set; }
        public string ErrorId { get; set; }

        public DbmCommandException()
        {
        }

        public DbmCommandException(string message) : base(message)
        {
        }

        public DbmCommandException(string message, Exception inner) : base(message, inner)
        {
        }

        protected DbmCommandException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Only the wrapped exception's ToString text becomes the message, and it is not kept as an
        /// inner exception.
        /// </summary>
        public DbmCommandException(lorsavia.maxdb.dbm.DbmCommandException wrappedException)
            : base(wrappedException.ToString())
        {
            ErrorCode = wrappedException.getErrorCode();
            ErrorId = (string)wrappedException.getErrorID();
        }
    }
}
