using System;
using java = global::java;
using j4n = global::net.sf.jni4net.attributes;
namespace lorsavia.maxdb.dbm
{
	// Generating interfaces instead of abstract classes Type:lorsavia.maxdb.dbm.MaxDbDbmFactory
	
	/// <summary>
	/// <para>JDBC driver database manager factory implementation</para>
	/// 
	/// <para>this factory implements <code>IMaxDbApiService</code> (so that it can be used directly) as well as new methods that provide access to the JDBC driver's internal database manager service (that can be obtained with MaxDBConnection.getService("IMaxDbApiService")</para>
	/// 
	/// <para>sample:</para>
	/// 
	/// <para><code><pre></para>
	/// 
	/// <para>MaxDbDbmFactory factory = new MaxDbDbmFactory();</para>
	/// 
	/// <para>IDbmSession session;</para>
	/// 
	/// <para>// either the internal local database manager service or you can pass an IMaxDbApiService instance (here: creating a local instance)</para>
	/// 
	/// <para>session = factory.createDbmSession("usercredentials",null);</para>
	/// 
	/// <para>// sendCommand must be called inside a try catch block!</para>
	/// <para>try {</para>
	/// <para>	// note that ("-u " is needed for manager operations that need a log in</para>
	/// <para>	System.out.println(session.sendCommand("-u SYSTEM,secret -c db_enum"));</para>
	/// <para>} catch (DbmCommandException e) {</para>
	/// <para>	System.out.println("ERROR: "+e.getMessage());</para>
	/// <para>}</para>
	/// 
	/// <para></pre></code></para>
	/// 
	/// <para>Note that this is intended for local JDBC driver use and will not work with jdbc networking disabled</para>
	/// </summary>
	/// <seealso cref="!:IMaxDbApiService" />
	/// <seealso cref="!:IDbmSession" />
	[j4n::JavaClassAttribute()]
	public class MaxDbDbmFactory : global::java.lang.Object, global::lorsavia.maxdb.dbm.IMaxDbApiService
	{
		// Constants
		
		// Fields
		
		// Constructors
		[global::net.sf.jni4net.attributes.JavaMethodAttribute("()V")]
		public MaxDbDbmFactory() :
			base((global::net.sf.jni4net.jni.JNIEnv)null)
		{
			// Creates the Java factory on the current thread's env; the no-argument form uses the
			// driver's own service.
			global::net.sf.jni4net.jni.JNIEnv __env = global::net.sf.jni4net.jni.JNIEnv.ThreadEnv;
			using (var __frame = new global::net.sf.jni4net.jni.LocalFrame(__env, 10)) 
			{
				__env.NewObject(staticClass, j4n__ctorMaxDbDbmFactory1, this);
			}
		}
		/// <summary>
		/// This overload takes a caller-supplied service in place of the driver's own.
		/// </summary>
		[global::net.sf.jni4net.attributes.JavaMethodAttribute("(Lwas/maxdb/dbm/IMaxDbApiService;)V")]
		public MaxDbDbmFactory(global::lorsavia.maxdb.dbm.IMaxDbApiService par0) :
			base((global::net.sf.jni4net.jni.JNIEnv)null)
		{
			global::net.sf.jni4net.jni.JNIEnv __env = global::net.sf.jni4net.jni.JNIEnv.ThreadEnv;
			using (var __frame = new global::net.sf.jni4net.jni.LocalFrame(__env, 12)) 
			{
				// par0 is passed as a full proxy, so a .NET implementation of IMaxDbApiService can
				// be handed to Java.
				__env.NewObject(staticClass, j4n__ctorMaxDbDbmFactory2, this, global::net.sf.jni4net.utils.Convertor.ParFullC2J<global::lorsavia.maxdb.dbm.IMaxDbApiService>(__env, par0));
			}
		}
		protected MaxDbDbmFactory(global::net.sf.jni4net.jni.JNIEnv __env)
			: base(__env)
		{
		}
		//javac
		public static global::java.lang.Class _class { get { return staticClass; } }
		/// <summary>
		/// Resolves the constructors and createDbmSession; the proxies cannot be used before this
		/// runs.
		/// </summary>
		private static void InitJNI(global::net.sf.jni4net.jni.JNIEnv __env, global::java.lang.Class __class)
		{
			staticClass = __class;
			j4n_createDbmSession0 = __env.GetMethodID(staticClass, "createDbmSession", "(Ljava/lang/String;Ljava/lang/String;)Lwas/maxdb/dbm/IDbmSession;");
			j4n__ctorMaxDbDbmFactory1 = __env.GetMethodID(staticClass, "<init>", "()V");
			j4n__ctorMaxDbDbmFactory2 = __env.GetMethodID(staticClass, "<init>", "(Lwas/maxdb/dbm/IMaxDbApiService;)V");
		}
		internal static global::java.lang.Class staticClass;
		internal static global::net.sf.jni4net.jni.MethodId j4n_createDbmSession0;
		
		[global::net.sf.jni4net.attributes.JavaMethodAttribute("(Ljava/lang/String;Ljava/lang/String;)Lwas/maxdb/dbm/IDbmSession;")]
		public virtual global::lorsavia.maxdb.dbm.IDbmSession createDbmSession(global::java.lang.String par0, global::java.lang.String par1)
		{
			global::net.sf.jni4net.jni.JNIEnv __env = this.Env;
			using (var __frame = new global::net.sf.jni4net.jni.LocalFrame(__env, 14)) 
			{
				// Errors raised by the Java factory surface as Java exceptions through this call.
				return global::net.sf.jni4net.utils.Convertor.FullJ2C<global::lorsavia.maxdb.dbm.IDbmSession>(__env, __env.CallObjectMethodPtr(this, j4n_createDbmSession0, global::net.sf.jni4net.utils.Convertor.ParStrongCp2J(par0), global::net.sf.jni4net.utils.Convertor.ParStrongCp2J(par1)));
			}
		}
		internal static global::net.sf.jni4net.jni.MethodId j4n__ctorMaxDbDbmFactory1;
		internal static global::net.sf.jni4net.jni.MethodId j4n__ctorMaxDbDbmFactory2;
		
		internal sealed class ContructionHelper : global::net.sf.jni4net.utils.IConstructionHelper
		{
			global::net.sf.jni4net.jni.IJvmProxy global::net.sf.jni4net.utils.IConstructionHelper.CreateProxy(global::net.sf.jni4net.jni.JNIEnv __env)
			{
				return new global::lorsavia.maxdb.dbm.MaxDbDbmFactory(__env);
			}
		} // class ContructionHelper
	} // class MaxDbDbmFactory
}
