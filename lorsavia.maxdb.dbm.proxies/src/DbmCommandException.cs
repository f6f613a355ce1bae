/*
 * Wraps a Java command exception so .NET code can catch it and read its numeric error code and
 * string error ID through JNI. The class has no public constructor, so instances only come from
 * ContructionHelper wrapping a Java object that already exists. InitJNI must have stored the class
 * and both method IDs before either getter is called.
 */
using System;
using java = global::java;
using j4n = global::net.sf.jni4net.attributes;
namespace lorsavia.maxdb.dbm
{
	// Generating interfaces instead of abstract classes Type:lorsavia.maxdb.dbm.DbmCommandException
	
	/// <summary>
	/// <para>is thrown by <code>sendCommand</code> and can be used in user code as well</para>
	/// </summary>
	[Serializable, j4n::JavaClassAttribute()]
	public class DbmCommandException : global::java.lang.Exception
	{
		// Constants
		
		// Fields
		
		// Constructors
		protected DbmCommandException(global::net.sf.jni4net.jni.JNIEnv __env)
			: base(__env)
		{
		}
		protected DbmCommandException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
		}
		//javac
		public static global::java.lang.Class _class { get { return staticClass; } }
		private static void InitJNI(global::net.sf.jni4net.jni.JNIEnv __env, global::java.lang.Class __class)
		{
			staticClass = __class;
			j4n_getErrorCode0 = __env.GetMethodID(staticClass, "getErrorCode", "()I");
			j4n_getErrorID1 = __env.GetMethodID(staticClass, "getErrorID", "()Ljava/lang/String;");
		}
		internal static global::java.lang.Class staticClass;
		internal static global::net.sf.jni4net.jni.MethodId j4n_getErrorCode0;
		[global::net.sf.jni4net.attributes.JavaMethodAttribute("()I")]
		public virtual int getErrorCode()
		{
			global::net.sf.jni4net.jni.JNIEnv __env = this.Env;
			using (var __frame = new global::net.sf.jni4net.jni.LocalFrame(__env, 10)) 
			{
				// Calls the Java getter on the wrapped object and returns its int unchanged.
				return __env.CallIntMethod(this, j4n_getErrorCode0);
			}
		}
		internal static global::net.sf.jni4net.jni.MethodId j4n_getErrorID1;
		[global::net.sf.jni4net.attributes.JavaMethodAttribute("()Ljava/lang/String;")]
		public virtual global::java.lang.String getErrorID()
		{
			global::net.sf.jni4net.jni.JNIEnv __env = this.Env;
			using (var __frame = new global::net.sf.jni4net.jni.LocalFrame(__env, 10)) 
			{
				// The Java method returns a raw object pointer, which StrongJ2CpString turns into
				// a java.lang.String proxy for the caller.
				return global::net.sf.jni4net.utils.Convertor.StrongJ2CpString(__env, __env.CallObjectMethodPtr(this, j4n_getErrorID1));
			}
		}
		
		/// <summary>
		/// Lets jni4net build a proxy around an existing Java instance through the protected JNIEnv
		/// constructor.
		/// </summary>
		internal sealed class ContructionHelper : global::net.sf.jni4net.utils.IConstructionHelper
		{
			global::net.sf.jni4net.jni.IJvmProxy global::net.sf.jni4net.utils.IConstructionHelper.CreateProxy(global::net.sf.jni4net.jni.JNIEnv __env)
			{
				return new global::lorsavia.maxdb.dbm.DbmCommandException(__env);
			}
		} // class ContructionHelper
	} // class DbmCommandException
}
