/*
 * Adapts a Java DBM session object to IInternalDbmSession by forwarding each call unchanged. It
 * rethrows the Java CommunicationException and DbmCommandException as this library's exception
 * types of the same names.
 */
namespace LORSAVIA.MaxDb.Dbm.Internal
{
	public class JavaDbmSession : IInternalDbmSession
	{
		private readonly lorsavia.maxdb.dbm.IDbmSession _javaSession;

		public JavaDbmSession(lorsavia.maxdb.dbm.IDbmSession javaSession)
		{
			_javaSession = javaSession;
		}

		public void Release()
		{
			try
			{
				_javaSession.release();
			}
			catch (lorsavia.maxdb.dbm.CommunicationException ex)
			{
				throw new CommunicationException(ex);
			}
		}

		public void Cancel()
		{
			try
			{
				_javaSession.cancel();
			}
			catch (lorsavia.maxdb.dbm.CommunicationException ex)
			{
				throw new CommunicationException(ex);
			}
		}

		public string SendCommand(string cmd)
		{
			try
			{
				// The Java call's result is cast to string, so a reply of any other type throws
				// InvalidCastException.
				return (string)_javaSession.sendCommand(cmd);
			}
			catch (lorsavia.maxdb.dbm.CommunicationException ex)
			{
				throw new CommunicationException(ex);
			}
			catch (lorsavia.maxdb.dbm.DbmCommandException ex)
			{
				throw new DbmCommandException(ex);
			}
		}
	}
}
