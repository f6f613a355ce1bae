/*
 * Creates low-level sessions per host and database; JavaDbmBridge implements it.
 */
namespace LORSAVIA.MaxDb.Dbm.Internal
{
	public interface IInternalDbmSessionFactory
	{
		IInternalDbmSession CreateInternalDbmSession(string hostname, string databaseName);
	}
}
