/*
 * Defines a factory contract that creates database manager sessions from two strings, and bridges
 * it in both directions across JNI. Through __IMaxDbApiService, .NET code calls a Java
 * implementation: InitJNI resolves the createDbmSession method ID, which the instance method then
 * invokes. __Init and createDbmSession0 work in the other direction, registering a native callback
 * through which Java calls a .NET implementation. IMaxDbApiService_ exposes the Java class that
 * the proxy's InitJNI stored.
 */
using System;
using System.Collections.Generic;
using java = global::java;
using j4n = global::net.sf.jni4net.attributes;
namespace lorsavia.maxdb.dbm
{
	// Generating interfaces instead of abstract classes Type:lorsavia.maxdb.dbm.IMaxDbApiService
	
	/// <summary>
	/// </summary>
	/// <remarks>
	/// <para>a database manager factory that can be used to create new database manager sessions</para>
	/// </remarks>
	/// <seealso cref="!:IDbmSession" />
	/// <seealso cref="!:MaxDbDbmFactory" />
	[global::net.sf.jni4net.attributes.JavaInterfaceAttribute()]
	public interface IMaxDbApiService
	{
		
		//
		// creates a new database manager session
		//
		[global::net.sf.jni4net.attributes.JavaMethodAttribute("(Ljava/lang/String;Ljava/lang/String;)Lwas/maxdb/dbm/IDbmSession;")]
		global::lorsavia.maxdb.dbm.IDbmSession createDbmSession(global::java.lang.String par0, global::java.lang.String par1);
	}
	/// <summary>
	/// These two attributes link the interface to this proxy class and to IMaxDbApiService_.
	/// </summary>
	[global::net.sf.jni4net.attributes.JavaProxyAttribute(typeof(global::lorsavia.maxdb.dbm.IMaxDbApiService), typeof(global::lorsavia.maxdb.dbm.IMaxDbApiService_))]
	[global::net.sf.jni4net.attributes.ClrWrapperAttribute(typeof(global::lorsavia.maxdb.dbm.IMaxDbApiService), typeof(global::lorsavia.maxdb.dbm.IMaxDbApiService_))]
	internal sealed class __IMaxDbApiService : global::java.lang.Object, global::lorsavia.maxdb.dbm.IMaxDbApiService
	{
		// Constructor(s)
		private __IMaxDbApiService(global::net.sf.jni4net.jni.JNIEnv __env) : base(__env)
		{
		}
		// Field(s)
		
		
		// JNI
		private static void InitJNI(global::net.sf.jni4net.jni.JNIEnv __env, global::java.lang.Class __class)
		{
			staticClass = __class;
			j4n_createDbmSession0 = __env.GetMethodID(staticClass, "createDbmSession", "(Ljava/lang/String;Ljava/lang/String;)Lwas/maxdb/dbm/IDbmSession;");
		}
		internal static global::java.lang.Class staticClass;
		internal static global::net.sf.jni4net.jni.MethodId j4n_createDbmSession0;
		
		//
		// creates a new database manager session
		//
		public global::lorsavia.maxdb.dbm.IDbmSession createDbmSession(global::java.lang.String par0, global::java.lang.String par1)
		{
			global::net.sf.jni4net.jni.JNIEnv __env = this.Env;
			using (var __frame = new global::net.sf.jni4net.jni.LocalFrame(__env, 14)) 
			{
				// Both strings go to Java as object references, and the Java result is converted
				// back into an IDbmSession for the caller.
				return global::net.sf.jni4net.utils.Convertor.FullJ2C<global::lorsavia.maxdb.dbm.IDbmSession>(__env, __env.CallObjectMethodPtr(this, j4n_createDbmSession0, global::net.sf.jni4net.utils.Convertor.ParStrongCp2J(par0), global::net.sf.jni4net.utils.Convertor.ParStrongCp2J(par1)));
			}
		}
		
		private static global::System.Collections.Generic.List<global::net.sf.jni4net.jni.JNINativeMethod> __Init(global::net.sf.jni4net.jni.JNIEnv __env, global::java.lang.Class __class)
		{
			global::System.Type @__type = typeof(__IMaxDbApiService);
			global::System.Collections.Generic.List<global::net.sf.jni4net.jni.JNINativeMethod> __methods = new global::System.Collections.Generic.List<global::net.sf.jni4net.jni.JNINativeMethod>();
			// Maps the Java method name and descriptor to the static createDbmSession0 below, so
			// that signature must match its parameters exactly.
			__methods.Add(global::net.sf.jni4net.jni.JNINativeMethod.Create(@__type, "createDbmSession", "createDbmSession0", "(Ljava/lang/String;Ljava/lang/String;)Lwas/maxdb/dbm/IDbmSession;"));
			return __methods;
		}
		private static global::net.sf.jni4net.utils.JniHandle createDbmSession0(global::System.IntPtr __envp, global::net.sf.jni4net.utils.JniLocalHandle __obj, global::net.sf.jni4net.utils.JniLocalHandle par0, global::net.sf.jni4net.utils.JniLocalHandle par1)
		{
			global::net.sf.jni4net.jni.JNIEnv __env = global::net.sf.jni4net.jni.JNIEnv.Wrap(__envp);
			global::net.sf.jni4net.utils.JniHandle __result = default(global::net.sf.jni4net.utils.JniHandle);
			try
			{
				// Resolves the Java receiver back into the .NET object that implements the
				// interface, then converts both Java strings before calling it.
				IMaxDbApiService self = global::net.sf.jni4net.utils.Convertor.FullJ2C<global::lorsavia.maxdb.dbm.IMaxDbApiService>(__env, __obj);
				// FullC2J turns the returned session into a Java reference; if the call throws,
				// the result keeps its default handle.
				__result = global::net.sf.jni4net.utils.Convertor.FullC2J<global::lorsavia.maxdb.dbm.IDbmSession>(__env, self.createDbmSession(global::net.sf.jni4net.utils.Convertor.StrongJ2CpString(__env, par0), global::net.sf.jni4net.utils.Convertor.StrongJ2CpString(__env, par1)));
			}
			catch (global::System.Exception __ex)
			{
				// A .NET exception must not unwind through native frames, so it is handed to the
				// JVM, which raises it once the callback returns.
				__env.ThrowExisting(__ex);
			}
			// On failure this returns the default handle while the Java exception is pending.
			return __result;
		}
		
		internal sealed class ContructionHelper : global::net.sf.jni4net.utils.IConstructionHelper
		{
			global::net.sf.jni4net.jni.IJvmProxy global::net.sf.jni4net.utils.IConstructionHelper.CreateProxy(global::net.sf.jni4net.jni.JNIEnv __env)
			{
				return new global::lorsavia.maxdb.dbm.__IMaxDbApiService(__env);
			}
		} // class ContructionHelper
	} // class __IMaxDbApiService
	
	public class IMaxDbApiService_
	{
		/// <summary>
		/// Returns null until the proxy's InitJNI has run.
		/// </summary>
		public static global::java.lang.Class _class { get { return global::lorsavia.maxdb.dbm.__IMaxDbApiService.staticClass; } }
		public IMaxDbApiService_()
		{
		}
	}
}
