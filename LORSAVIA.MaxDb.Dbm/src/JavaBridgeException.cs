/*
 * Defines a serializable exception type with only the four standard exception constructors and no
 * extra state, so it carries just a message and an optional inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace LORSAVIA.MaxDb.Dbm
{
    [Serializable]
    public class JavaBridgeException : Exception
    {
        public JavaBridgeException()
        {
        }

        public JavaBridgeException(string message)
            : base(message)
        {
        }

        public JavaBridgeException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected JavaBridgeException(
            SerializationInfo info,
            StreamingContext context) : base(info, context)
        {
        }
    }
}
