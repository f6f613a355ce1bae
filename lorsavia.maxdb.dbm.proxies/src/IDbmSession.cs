using System;
using System.Collections.Generic;
using java = global::java;
using j4n = global::net.sf.jni4net.attributes;
namespace lorsavia.maxdb.dbm
{
	// Generating interfaces instead of abstract classes Type:lorsavia.maxdb.dbm.IDbmSession
	
	/// <summary>
	/// </summary>
	/// <remarks>
	/// <para>a database manager session interface</para>
	/// </remarks>
	/// <seealso cref="!:DbmCommand" />
	[global::net.sf.jni4net.attributes.JavaInterfaceAttribute()]
	public interface IDbmSession
	{
		
		//
		// used to indicate the end of database manager session usage; the client should not access a database manager after calling <code>release</code>, because it is not promised that this remote instance even still exists after calling <code>release</code>
		//
		[global::net.sf.jni4net.attributes.JavaMethodAttribute("()V")]
		void release();
		
		//
		// cancels all cyclic operations; can be called to terminate long running operations like backup of -xuser login databases
		//
		[global::net.sf.jni4net.attributes.JavaMethodAttribute("()V")]
		void cancel();
		
		//
		// sends a command to the database and returns the command output; note that you have to be logged in database (with -u or -usql login) if you want to send database commands
		//
		[global::net.sf.jni4net.attributes.JavaMethodAttribute("(Ljava/lang/String;)Ljava/lang/String;")]
		global::java.lang.String sendCommand(global::java.lang.String par0);
	}
	/// <summary>
	/// These attributes tie the interface to this proxy and to IDbmSession_, which exposes the Java
	/// class object.
	/// </summary>
	[global::net.sf.jni4net.attributes.JavaProxyAttribute(typeof(global::lorsavia.maxdb.dbm.IDbmSession), typeof(global::lorsavia.maxdb.dbm.IDbmSession_))]
	[global::net.sf.jni4net.attributes.ClrWrapperAttribute(typeof(global::lorsavia.maxdb.dbm.IDbmSession), typeof(global::lorsavia.maxdb.dbm.IDbmSession_))]
	internal sealed class __IDbmSession : global::java.lang.Object, global::lorsavia.maxdb.dbm.IDbmSession
	{
		// Constructor(s)
		private __IDbmSession(global::net.sf.jni4net.jni.JNIEnv __env) : base(__env)
		{
		}
		// Field(s)
		
		
		// JNI
		private static void InitJNI(global::net.sf.jni4net.jni.JNIEnv __env, global::java.lang.Class __class)
		{
			staticClass = __class;
			// Method IDs resolved here back the three calls below; their descriptors must match
			// the Java interface.
			j4n_release0 = __env.GetMethodID(staticClass, "release", "()V");
			j4n_cancel1 = __env.GetMethodID(staticClass, "cancel", "()V");
			j4n_sendCommand2 = __env.GetMethodID(staticClass, "sendCommand", "(Ljava/lang/String;)Ljava/lang/String;");
		}
		internal static global::java.lang.Class staticClass;
		internal static global::net.sf.jni4net.jni.MethodId j4n_release0;
		
		//
		// used to indicate the end of database manager session usage; the client should not access a database manager after calling <code>release</code>, because it is not promised that this remote instance even still exists after calling <code>release</code>
		//
		public void release()
		{
			global::net.sf.jni4net.jni.JNIEnv __env = this.Env;
			using (var __frame = new global::net.sf.jni4net.jni.LocalFrame(__env, 10)) 
			{
				// After this call the session should not be used again: the remote instance may no
				// longer exist.
				__env.CallVoidMethod(this, j4n_release0);
			}
		}
		internal static global::net.sf.jni4net.jni.MethodId j4n_cancel1;
		
		//
		// cancels all cyclic operations; can be called to terminate long running operations like backup of -xuser login databases
		//
		public void cancel()
		{
			global::net.sf.jni4net.jni.JNIEnv __env = this.Env;
			using (var __frame = new global::net.sf.jni4net.jni.LocalFrame(__env, 10)) 
			{
				// Meant to be called while another call, for example a long sendCommand, is still
				// running, which is why it is a separate call.
				__env.CallVoidMethod(this, j4n_cancel1);
			}
		}
		internal static global::net.sf.jni4net.jni.MethodId j4n_sendCommand2;
		
		//
		// sends a command to the database and returns the command output; note that you have to be logged in database (with -u or -usql login) if you want to send database commands
		//
		public global::java.lang.String sendCommand(global::java.lang.String par0)
		{
			global::net.sf.jni4net.jni.JNIEnv __env = this.Env;
			using (var __frame = new global::net.sf.jni4net.jni.LocalFrame(__env, 12)) 
			{
				// A command error or communication failure on the Java side is raised as a Java
				// exception through this call, not as a return value.
				return global::net.sf.jni4net.utils.Convertor.StrongJ2CpString(__env, __env.CallObjectMethodPtr(this, j4n_sendCommand2, global::net.sf.jni4net.utils.Convertor.ParStrongCp2J(par0)));
			}
		}
		
		/// <summary>
		/// Lists the .NET callbacks that Java calls through this interface; each entry's name,
		/// managed method and descriptor must stay in step with the static methods below.
		/// </summary>
		private static global::System.Collections.Generic.List<global::net.sf.jni4net.jni.JNINativeMethod> __Init(global::net.sf.jni4net.jni.JNIEnv __env, global::java.lang.Class __class)
		{
			global::System.Type @__type = typeof(__IDbmSession);
			global::System.Collections.Generic.List<global::net.sf.jni4net.jni.JNINativeMethod> __methods = new global::System.Collections.Generic.List<global::net.sf.jni4net.jni.JNINativeMethod>();
			__methods.Add(global::net.sf.jni4net.jni.JNINativeMethod.Create(@__type, "release", "release0", "()V"));
			__methods.Add(global::net.sf.jni4net.jni.JNINativeMethod.Create(@__type, "cancel", "cancel1", "()V"));
			__methods.Add(global::net.sf.jni4net.jni.JNINativeMethod.Create(@__type, "sendCommand", "sendCommand2", "(Ljava/lang/String;)Ljava/lang/String;"));
			return __methods;
		}
		/// <summary>
		/// Callback from Java into a .NET implementation; the env pointer is wrapped for this call
		/// only.
		/// </summary>
		private static void release0(global::System.IntPtr __envp, global::net.sf.jni4net.utils.JniLocalHandle __obj)
		{
			global::net.sf.jni4net.jni.JNIEnv __env = global::net.sf.jni4net.jni.JNIEnv.Wrap(__envp);
			try
			{
				IDbmSession self = global::net.sf.jni4net.utils.Convertor.FullJ2C<global::lorsavia.maxdb.dbm.IDbmSession>(__env, __obj);
				self.release();
			}
			catch (global::System.Exception __ex)
			{
				// .NET exceptions must not unwind into the JVM; they are turned into a pending
				// Java exception instead.
				__env.ThrowExisting(__ex);
			}
		}
		private static void cancel1(global::System.IntPtr __envp, global::net.sf.jni4net.utils.JniLocalHandle __obj)
		{
			global::net.sf.jni4net.jni.JNIEnv __env = global::net.sf.jni4net.jni.JNIEnv.Wrap(__envp);
			try
			{
				IDbmSession self = global::net.sf.jni4net.utils.Convertor.FullJ2C<global::lorsavia.maxdb.dbm.IDbmSession>(__env, __obj);
				self.cancel();
			}
			catch (global::System.Exception __ex)
			{
				// Same translation as in release0, so that Java sees any failure of cancel.
				__env.ThrowExisting(__ex);
			}
		}
		private static global::net.sf.jni4net.utils.JniHandle sendCommand2(global::System.IntPtr __envp, global::net.sf.jni4net.utils.JniLocalHandle __obj, global::net.sf.jni4net.utils.JniLocalHandle par0)
		{
			global::net.sf.jni4net.jni.JNIEnv __env = global::net.sf.jni4net.jni.JNIEnv.Wrap(__envp);
			// Stays a null handle if the call throws; Java then reads the pending exception, not
			// this value.
			global::net.sf.jni4net.utils.JniHandle __result = default(global::net.sf.jni4net.utils.JniHandle);
			try
			{
				IDbmSession self = global::net.sf.jni4net.utils.Convertor.FullJ2C<global::lorsavia.maxdb.dbm.IDbmSession>(__env, __obj);
				// The command text is turned into a .NET string and the result back into a Java
				// string.
				__result = global::net.sf.jni4net.utils.Convertor.StrongCp2J(self.sendCommand(global::net.sf.jni4net.utils.Convertor.StrongJ2CpString(__env, par0)));
			}
			catch (global::System.Exception __ex)
			{
				__env.ThrowExisting(__ex);
			}
			return __result;
		}
		
		internal sealed class ContructionHelper : global::net.sf.jni4net.utils.IConstructionHelper
		{
			global::net.sf.jni4net.jni.IJvmProxy global::net.sf.jni4net.utils.IConstructionHelper.CreateProxy(global::net.sf.jni4net.jni.JNIEnv __env)
			{
				return new global::lorsavia.maxdb.dbm.__IDbmSession(__env);
			}
		} // class ContructionHelper
	} // class __IDbmSession
	
	/// <summary>
	/// Gives access to the Java class object of the interface, which is only set after InitJNI has
	/// run.
	/// </summary>
	public class IDbmSession_
	{
		public static global::java.lang.Class _class { get { return global::lorsavia.maxdb.dbm.__IDbmSession.staticClass; } }
		public IDbmSession_()
		{
		}
	}
}
