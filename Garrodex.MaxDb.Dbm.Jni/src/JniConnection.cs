/*
 * Wraps a session object behind the connection interface used elsewhere for database
 * administration, with a dedicated exception type for bridge failures. ConnectAdminAsync creates
 * the session, and Cancel, Release and Dispose then act on that stored session. Every async method
 * finishes its work synchronously and returns an already completed task.
 */
using System;
using System.Threading.Tasks;
using Garrodex.MaxDb.Dbm.Configuration;
using Garrodex.MaxDb.Dbm.Tracing;

namespace Garrodex.MaxDb.Dbm.Jni
{
    [Serializable]
    public class JavaBridgeException : Exception
    {
        public JavaBridgeException()
        {
        }

        public JavaBridgeException(string message) : base(message)
        {
        }

        public JavaBridgeException(string message, Exception inner) : base(message, inner)
        {
        }

        protected JavaBridgeException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }

    internal class JniConnection : IJniConnection
    {
        private readonly IJniSessionFactory _sessionFactory;
        private readonly DbAdminClientSettings _settings;

        public JniConnection(IJniSessionFactory sessionFactory, DbAdminClientSettings settings)
        {
            _sessionFactory = sessionFactory;
            _settings = settings;
        }

        public IJniSession Session { get; private set; }

        public Task ConnectAdminAsync(string dbname, string dbroot, string pgm)
        {
            // Only the configured hostname and the given database name reach the factory, and each
            // call replaces any earlier session.
            Session = _sessionFactory.CreateJniSession(_settings.Hostname, dbname);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Needs a prior ConnectAdminAsync, since Session is null until then and this call
        /// dereferences it.
        /// </summary>
        public Task CancelAsync()
        {
            Session.Cancel();
            return Task.CompletedTask;
        }


        public Task ReleaseAsync()
        {
            Session.Release();
            return Task.CompletedTask;
        }


        public void ConfigureCommunicationSettings(DbAdminClientSettings settings, string code, string replytreatment)
        {
        }

        public object CreateCommandContext(bool noCompression)
        {
            // The context only carries a back-reference to this connection for later command
            // handling.
            return new JniConnectionContext { Connection = this };
        }

        public void TraceConnection(ITraceWriter traceWriter)
        {
        }


        public bool InCommunication { get; set; }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The null check lets Dispose run on a connection that never connected, and
                // clearing Session afterwards keeps a second Dispose from releasing again.
                Session?.Release();
                Session = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
