/*
 * Base for writer commands tied to a session, adding a settable Guid SessionId that is Guid.Empty
 * until assigned.
 */
using System;

namespace LORSAVIA.MaxDb.Vss
{
    public abstract class SessionCommand : WriterCommand
    {
        private Guid sessionId;

        protected SessionCommand()
        {
        }

        public Guid SessionId {
            get { return sessionId; }
            set { sessionId = value; }
        }
    }
}
