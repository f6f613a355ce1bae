/*
 * Low-level DBM session contract, implemented by JavaDbmSession over a Java session object.
 */
namespace LORSAVIA.MaxDb.Dbm.Internal
{
	public interface IInternalDbmSession
	{
		void Release();

		void Cancel();

		string SendCommand(string cmd);
	}
}
