/*
 * A DbmClient whose sessions come from a JavaDbmBridge and which works only after
 * JavaDbmBridge.Setup has run; the static SetupJavaBridge just forwards to it.
 */
using LORSAVIA.MaxDb.Dbm.Internal;

namespace LORSAVIA.MaxDb.Dbm
{
	public class JavaDbmClient : DbmClient
	{
		public JavaDbmClient()
		{
			if (!JavaDbmBridge.IsSetUp)
				throw new JavaBridgeException("Setup Java bridge before using JavaDbmClient (method JavaDbmBridge.Setup).");

			DBMSessionFactory = new JavaDbmBridge();
		}

        [System.Obsolete("use JavaDbmBridge.Setup")]
		public static void SetupJavaBridge(IJavaBridgeSetup javaBridgeSetup)
		{
		    JavaDbmBridge.Setup(javaBridgeSetup);
		}
	}
}
