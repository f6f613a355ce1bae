// Stand-in for jni4net's java.lang proxies: Object, String, Class and Exception, each over its Java
// object (here a C# object, a .NET string for java.lang.String).
using System;
using System.Runtime.Serialization;
using net.sf.jni4net.jni;

namespace java.lang
{
	public class Object : IJvmProxy, IPeerHolder
	{
		private JNIEnv _env;

		public Object(JNIEnv env)
		{
			_env = env;
		}

		public object Peer { get; private set; }

		public JNIEnv Env => _env ?? JNIEnv.ThreadEnv;

		void IPeerHolder.Bind(JNIEnv env, object peer) => Bind(env, peer);

		internal void Bind(JNIEnv env, object peer)
		{
			_env = env;
			Peer = peer;
		}

		public override string ToString() => Peer?.ToString();
	}

	public class String : Object
	{
		private String(string value) : base(null)
		{
			Bind(null, value);
		}

		public static implicit operator String(string value) => value == null ? null : new String(value);

		public static explicit operator string(String value) => (string)value?.Peer;
	}

	public class Class : Object
	{
		internal Class(string name, Type javaType) : base(null)
		{
			Name = name;
			JavaType = javaType;
		}

		internal string Name { get; }

		internal Type JavaType { get; }
	}

	[Serializable]
	public class Exception : System.Exception, IJvmProxy, IPeerHolder
	{
		private readonly Object _object;

		public Exception(JNIEnv env)
		{
			_object = new Object(env);
		}

		protected Exception(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			_object = new Object(null);
		}

		public object Peer => _object.Peer;

		void IPeerHolder.Bind(JNIEnv env, object peer) => _object.Bind(env, peer);

		public JNIEnv Env => _object.Env;

		public override string Message => ((JavaSide.Throwable)Peer)?.getMessage() ?? base.Message;

		public override string ToString() => Peer?.ToString() ?? base.ToString();
	}
}
