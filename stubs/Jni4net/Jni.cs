// Stand-in for jni4net's JNI layer (net.sf.jni4net.jni, .utils, .attributes): calls on a proxy are
// made on its Java object, which here is a C# object of DbmClient.cs, by method name; a Java
// exception thrown by a call comes back as its proxy exception.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace net.sf.jni4net.attributes
{
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
	public class JavaMethodAttribute : Attribute
	{
		public JavaMethodAttribute(string signature) { }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class JavaClassAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Interface)]
	public class JavaInterfaceAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public class JavaProxyAttribute : Attribute
	{
		public JavaProxyAttribute(Type @interface, Type staticType) { Interface = @interface; }

		public Type Interface { get; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class ClrWrapperAttribute : Attribute
	{
		public ClrWrapperAttribute(Type @interface, Type staticType) { }
	}
}

namespace net.sf.jni4net.utils
{
	using net.sf.jni4net.jni;

	public interface IConstructionHelper
	{
		IJvmProxy CreateProxy(JNIEnv env);
	}

	/// <summary>A reference to a Java object.</summary>
	public struct JniHandle
	{
		internal object Target;
	}

	public struct JniLocalHandle
	{
		internal object Target;
	}

	public static class Convertor
	{
		public static Value ParStrongCp2J(object obj) => new Value { Target = obj is IPeerHolder holder ? holder.Peer : obj };

		public static Value ParPrimC2J(int value) => new Value { Target = value };

		public static Value ParFullC2J<T>(JNIEnv env, T obj) => new Value { Target = obj is IPeerHolder holder ? holder.Peer : obj };

		public static java.lang.String StrongJ2CpString(JNIEnv env, JniLocalHandle handle) => (string)handle.Target;

		public static JniHandle StrongCp2J(java.lang.String value) => new JniHandle { Target = value?.Peer };

		public static JniHandle FullC2J<T>(JNIEnv env, T obj) => new JniHandle { Target = obj is IPeerHolder holder ? holder.Peer : obj };

		public static T FullJ2C<T>(JNIEnv env, JniLocalHandle handle) => (T)(object)env.Wrap(handle.Target, typeof(T));
	}
}

namespace net.sf.jni4net.jni
{
	using net.sf.jni4net.utils;

	public interface IJvmProxy
	{
	}

	/// <summary>A proxy and its Java object.</summary>
	internal interface IPeerHolder
	{
		object Peer { get; }

		void Bind(JNIEnv env, object peer);
	}

	/// <summary>An argument of a Java call.</summary>
	public struct Value
	{
		internal object Target;
	}

	public class MethodId
	{
		internal MethodId(string name, string signature)
		{
			Name = name;
			Signature = signature;
		}

		internal string Name { get; }

		internal string Signature { get; }
	}

	public class LocalFrame : IDisposable
	{
		public LocalFrame(JNIEnv env, int capacity) { }

		public void Dispose() { }
	}

	public class JNINativeMethod
	{
		public static JNINativeMethod Create(Type type, string name, string clrName, string signature) => new JNINativeMethod();
	}

	public class JNIEnv
	{
		private static JNIEnv _threadEnv;
		private readonly bool _verbose;

		internal JNIEnv(bool verbose)
		{
			_verbose = verbose;
		}

		public static JNIEnv ThreadEnv
		{
			get => _threadEnv ?? throw new InvalidOperationException("The JVM is not created (Bridge.CreateJVM).");
			internal set => _threadEnv = value;
		}

		public static JNIEnv Wrap(IntPtr envPointer) => ThreadEnv;

		public MethodId GetMethodID(java.lang.Class javaClass, string name, string signature) => new MethodId(name, signature);

		public void NewObject(java.lang.Class javaClass, MethodId constructor, IJvmProxy proxy, params Value[] args)
		{
			var values = args.Select(arg => arg.Target).ToArray();
			var ctor = javaClass.JavaType.GetConstructors().Single(c => c.GetParameters().Length == values.Length && c.GetParameters().Zip(values, (p, v) => v == null || p.ParameterType.IsInstanceOfType(v)).All(ok => ok));
			((IPeerHolder)proxy).Bind(this, Call(() => ctor.Invoke(values)));
		}

		public void CallVoidMethod(IJvmProxy obj, MethodId method, params Value[] args) => Invoke(obj, method, args);

		public int CallIntMethod(IJvmProxy obj, MethodId method, params Value[] args) => (int)Invoke(obj, method, args);

		public JniLocalHandle CallObjectMethodPtr(IJvmProxy obj, MethodId method, params Value[] args) => new JniLocalHandle { Target = Invoke(obj, method, args) };

		public void ThrowExisting(Exception exception) => ExceptionDispatchInfo.Capture(exception).Throw();

		private object Invoke(IJvmProxy obj, MethodId method, Value[] args)
		{
			var target = ((IPeerHolder)obj).Peer;
			if (_verbose) Console.Error.WriteLine("jni4net: {0}.{1}{2}", target.GetType().Name, method.Name, method.Signature);
			var values = args.Select(arg => arg.Target).ToArray();
			var member = target.GetType().GetMethods().Single(m => m.Name == method.Name && m.GetParameters().Length == values.Length);
			return Call(() => member.Invoke(target, values));
		}

		/// <summary>Runs a Java call; a Java exception leaves it as the proxy of its class.</summary>
		private object Call(Func<object> call)
		{
			try
			{
				return call();
			}
			catch (TargetInvocationException ex) when (ex.InnerException is JavaSide.Throwable throwable)
			{
				throw (Exception)Wrap(throwable, typeof(java.lang.Exception));
			}
		}

		/// <summary>The proxy of a Java object: that of the interface asked for, else of its own class.</summary>
		internal object Wrap(object target, Type expected)
		{
			if (target == null) return null;
			var javaName = expected.IsInterface ? expected.FullName : JavaSide.DbmClientClasses.All.First(c => c.Value == target.GetType()).Key;
			var helper = (IConstructionHelper)Activator.CreateInstance(Bridge.Proxies[javaName].GetNestedType("ContructionHelper", BindingFlags.NonPublic));
			var proxy = (IPeerHolder)helper.CreateProxy(this);
			proxy.Bind(this, target);
			return proxy;
		}
	}
}
