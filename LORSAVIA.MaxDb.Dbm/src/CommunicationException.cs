/*
 * Wraps a failure from the lowercase-namespace CommunicationException in a serializable .NET
 * exception, copying its detail error code and return code into settable properties. The standard
 * constructors leave both codes at zero.
 */
using System;
using System.Runtime.Serialization;

namespace LORSAVIA.MaxDb.Dbm
{
    [Serializable]
    public class CommunicationException : Exception
    {
        public int DetailErrorCode { get; set; }
        public int ReturnCode { get; set; }

        public CommunicationException()
        {
        }

        public CommunicationException(string message) : base(message)
        {
        }

        public CommunicationException(string message, Exception inner) : base(message, inner)
        {
        }

        protected CommunicationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// The message is the wrapped exception's ToString text. No inner exception is attached, so
        /// the two codes are the only structured detail carried over.
        /// </summary>
        public CommunicationException(lorsavia.maxdb.dbm.CommunicationException wrappedException)
            : base(wrappedException.ToString())
        {
            DetailErrorCode = wrappedException.getDetailErrorCode();
            ReturnCode = wrappedException.getReturncode();
        }
    }
}
