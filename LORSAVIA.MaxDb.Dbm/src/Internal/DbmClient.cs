using System;
using System.Threading;
using System.Threading.Tasks;

namespace LORSAVIA.MaxDb.Dbm.Internal
{
	public class DbmClient : MarshalByRefObject, IDbmClient
	{
		protected IInternalDbmSessionFactory DBMSessionFactory;

		public DbmClient(IInternalDbmSessionFactory dbmSessionFactory)
		{
			DBMSessionFactory = dbmSessionFactory;
		}

		protected DbmClient() {}

		/// <summary>
		/// Opening blocks inside the worker task; polling every 100 ms lets cancellation return the
		/// caller early while the open may still be running.
		/// </summary>
		public async Task<IDbmSession> OpenSessionAsync(string hostname, string databaseName, CancellationToken cancellationToken)
		{
            var sessionTask = Task.Run(() =>
                                       {
                                           try
                                           {
                                               var session = OpenSession(hostname, databaseName);
                                               // If cancellation arrives after the connect, the new
                                               // session is disposed rather than returned, so the
                                               // connection is not leaked.
                                               if (!cancellationToken.IsCancellationRequested)
                                                   return session;

                                               // cancellation before session has connected > close freshly created session to avoid connection leak.
                                               session.Dispose();
                                               cancellationToken.ThrowIfCancellationRequested();
                                               // Unreachable: the line above always throws once
                                               // cancellation is requested.
                                               return null;
                                           }
                                           catch (lorsavia.maxdb.dbm.CommunicationException ex)
                                           {
                                               throw new CommunicationException(ex);
                                           }
                                       }, cancellationToken);

            while (!sessionTask.IsCompleted)
		    {
		        cancellationToken.ThrowIfCancellationRequested();
				// Not cancelled itself, so a session opened meanwhile is returned by the next check.
				await Task.Delay(100); //Do not wait for ever....
		    }

		    // The loop only ends once the task has completed; a failure rethrows as it is.
		    return await sessionTask;
		}

        public Task<IDbmSession> OpenSessionAsync(string hostname, string databaseName)
		{
			return OpenSessionAsync(hostname, databaseName, CancellationToken.None);
		}

		public IDbmSession OpenSession(string hostname, string databaseName)
		{
			return new DbmSession(DBMSessionFactory.CreateInternalDbmSession(hostname, databaseName));
		}
	}
}
