/*
 * Starts an in-process JVM once through jni4net, then acts as the factory for Java-backed DBM
 * sessions. Setup must succeed before a JavaDbmClient can be constructed, and that client then
 * uses this bridge to create its sessions.
 */
using System;
using System.IO;
using System.Reflection;
using lorsavia.maxdb.dbm;
using LORSAVIA.MaxDb.Dbm.Internal;

namespace LORSAVIA.MaxDb.Dbm
{
	public class JavaDbmBridge : MarshalByRefObject, IInternalDbmSessionFactory
	{
		private readonly MaxDbDbmFactory _javaDbmFactory = new MaxDbDbmFactory();

		internal JavaDbmBridge()
		{
		}

		public static bool IsSetUp { get; set; }

		public static void Setup(IJavaBridgeSetup javaBridgeSetup)
		{
			// This runs before the null check, so once setup has succeeded every later call
			// returns here, even with null.
			if (IsSetUp)
				return;

			if (javaBridgeSetup == null)
				throw new ArgumentNullException("javaBridgeSetup");

			try
			{
				var setup = new net.sf.jni4net.BridgeSetup(false)
				            	{
				            		Verbose = javaBridgeSetup.Verbose,
									JavaHome = javaBridgeSetup.JavaHome
				            	};

			    var folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			    setup.AddAllJarsClassPath(folder);

				setup.AddClassPath(javaBridgeSetup.DbClientPath);
				net.sf.jni4net.Bridge.CreateJVM(setup);
				net.sf.jni4net.Bridge.RegisterAssembly(typeof(MaxDbDbmFactory).Assembly);

				// Set only after all steps succeed; on failure it stays false, and the exception
				// is wrapped in JavaBridgeException.
				IsSetUp = true;
			}
			catch (Exception ex)
			{
				throw new JavaBridgeException("Failed to setup java bridge", ex);
			}
		}

		public IInternalDbmSession CreateInternalDbmSession(string hostname, string databaseName)
		{
			try
			{
				return new JavaDbmSession(_javaDbmFactory.createDbmSession(hostname, databaseName));
			}
			catch (lorsavia.maxdb.dbm.CommunicationException ex)
			{
				throw new CommunicationException(ex);
			}
		}
	}
}
