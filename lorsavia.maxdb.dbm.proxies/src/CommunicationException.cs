/*
 * Wraps a Java communication exception class so .NET code can create one, catch it and read its
 * return code and detail error code through JNI. InitJNI stores the Java class and resolves one
 * method ID for each Java constructor and getter. The public constructors and both getters rely on
 * those static IDs, so InitJNI must have run before any of them is used. The public constructors
 * create a new Java object. The protected JNIEnv constructor, reached through ContructionHelper,
 * only wraps a Java object that already exists.
 */
using System;
using java = global::java;
using j4n = global::net.sf.jni4net.attributes;
namespace lorsavia.maxdb.dbm
{
	// Generating interfaces instead of abstract classes Type:lorsavia.maxdb.dbm.CommunicationException
	
	/// <summary>
	/// <para>can be used to throw general communication exceptions: eg when I/O errors occur</para>
	/// </summary>
	[Serializable, j4n::JavaClassAttribute()]
	public class CommunicationException : global::java.lang.Exception
	{
		// Constants
		
		// Fields
		
		// Constructors
		[global::net.sf.jni4net.attributes.JavaMethodAttribute("(Lcom/sap/dbtech/rte/comm/RTEException;)V")]
		public CommunicationException(global::java.lang.Exception par0) :
			base((global::net.sf.jni4net.jni.JNIEnv)null)
		{
			// The base was given a null environment, so the constructor takes the current thread's
			// JNI environment instead of this.Env.
			global::net.sf.jni4net.jni.JNIEnv __env = global::net.sf.jni4net.jni.JNIEnv.ThreadEnv;
			// Local references created while converting arguments are released when the frame is
			// disposed at the end of the using block.
			using (var __frame = new global::net.sf.jni4net.jni.LocalFrame(__env, 12)) 
			{
				// Runs the Java constructor with the single-exception signature and binds the new
				// Java object to this proxy. The argument is passed as a Java object reference.
				__env.NewObject(staticClass, j4n__ctorCommunicationException2, this, global::net.sf.jni4net.utils.Convertor.ParStrongCp2J(par0));
			}
		}
		[global::net.sf.jni4net.attributes.JavaMethodAttribute("(Ljava/lang/String;II)V")]
		public CommunicationException(global::java.lang.String par0, int par1, int par2) :
			base((global::net.sf.jni4net.jni.JNIEnv)null)
		{
			global::net.sf.jni4net.jni.JNIEnv __env = global::net.sf.jni4net.jni.JNIEnv.ThreadEnv;
			using (var __frame = new global::net.sf.jni4net.jni.LocalFrame(__env, 16)) 
			{
				// The string is passed as a Java reference and both ints as primitive JNI values.
				// They follow the order of the (String, int, int) signature that InitJNI resolved.
				__env.NewObject(staticClass, j4n__ctorCommunicationException3, this, global::net.sf.jni4net.utils.Convertor.ParStrongCp2J(par0), global::net.sf.jni4net.utils.Convertor.ParPrimC2J(par1), global::net.sf.jni4net.utils.Convertor.ParPrimC2J(par2));
			}
		}
		[global::net.sf.jni4net.attributes.JavaMethodAttribute("(Ljava/lang/String;I)V")]
		public CommunicationException(global::java.lang.String par0, int par1) :
			base((global::net.sf.jni4net.jni.JNIEnv)null)
		{
			global::net.sf.jni4net.jni.JNIEnv __env = global::net.sf.jni4net.jni.JNIEnv.ThreadEnv;
			using (var __frame = new global::net.sf.jni4net.jni.LocalFrame(__env, 14)) 
			{
				__env.NewObject(staticClass, j4n__ctorCommunicationException4, this, global::net.sf.jni4net.utils.Convertor.ParStrongCp2J(par0), global::net.sf.jni4net.utils.Convertor.ParPrimC2J(par1));
			}
		}
		/// <summary>
		/// Wraps an existing Java object without calling any Java constructor;
		/// ContructionHelper.CreateProxy uses it.
		/// </summary>
		protected CommunicationException(global::net.sf.jni4net.jni.JNIEnv __env)
			: base(__env)
		{
		}
		/// <summary>
		/// Supports the .NET serialization that the Serializable attribute allows, and only
		/// forwards to the base class.
		/// </summary>
		protected CommunicationException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
		}
		//javac
		public static global::java.lang.Class _class { get { return staticClass; } }
		private static void InitJNI(global::net.sf.jni4net.jni.JNIEnv __env, global::java.lang.Class __class)
		{
			staticClass = __class;
			// Each name and descriptor must match the Java class exactly, or the lookup fails and
			// that member cannot be called.
			j4n_getReturncode0 = __env.GetMethodID(staticClass, "getReturncode", "()I");
			j4n_getDetailErrorCode1 = __env.GetMethodID(staticClass, "getDetailErrorCode", "()I");
			j4n__ctorCommunicationException2 = __env.GetMethodID(staticClass, "<init>", "(Lcom/sap/dbtech/rte/comm/RTEException;)V");
			j4n__ctorCommunicationException3 = __env.GetMethodID(staticClass, "<init>", "(Ljava/lang/String;II)V");
			j4n__ctorCommunicationException4 = __env.GetMethodID(staticClass, "<init>", "(Ljava/lang/String;I)V");
		}
		internal static global::java.lang.Class staticClass;
		internal static global::net.sf.jni4net.jni.MethodId j4n_getReturncode0;
		[global::net.sf.jni4net.attributes.JavaMethodAttribute("()I")]
		public virtual int getReturncode()
		{
			// Uses the environment stored on the proxy, unlike the constructors, because by this
			// point a Java object is bound to it.
			global::net.sf.jni4net.jni.JNIEnv __env = this.Env;
			using (var __frame = new global::net.sf.jni4net.jni.LocalFrame(__env, 10)) 
			{
				return __env.CallIntMethod(this, j4n_getReturncode0);
			}
		}
		internal static global::net.sf.jni4net.jni.MethodId j4n_getDetailErrorCode1;
		[global::net.sf.jni4net.attributes.JavaMethodAttribute("()I")]
		public virtual int getDetailErrorCode()
		{
			global::net.sf.jni4net.jni.JNIEnv __env = this.Env;
			using (var __frame = new global::net.sf.jni4net.jni.LocalFrame(__env, 10)) 
			{
				return __env.CallIntMethod(this, j4n_getDetailErrorCode1);
			}
		}
		internal static global::net.sf.jni4net.jni.MethodId j4n__ctorCommunicationException2;
		internal static global::net.sf.jni4net.jni.MethodId j4n__ctorCommunicationException3;
		internal static global::net.sf.jni4net.jni.MethodId j4n__ctorCommunicationException4;
		
		internal sealed class ContructionHelper : global::net.sf.jni4net.utils.IConstructionHelper
		{
			global::net.sf.jni4net.jni.IJvmProxy global::net.sf.jni4net.utils.IConstructionHelper.CreateProxy(global::net.sf.jni4net.jni.JNIEnv __env)
			{
				return new global::lorsavia.maxdb.dbm.CommunicationException(__env);
			}
		} // class ContructionHelper
	} // class CommunicationException
}
