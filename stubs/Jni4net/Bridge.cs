// Stand-in for the jni4net Java bridge (net.sf.jni4net): the members that the generated proxies of
// 014 and 013's JavaDbmBridge call. There is no Java virtual machine here: the "JVM" is this
// process, and the Java classes behind the proxies are the C# classes of DbmClient.cs, found on the
// class path when it holds sapdbc.jar.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using net.sf.jni4net.attributes;
using net.sf.jni4net.jni;

namespace net.sf.jni4net
{
	public class BridgeSetup
	{
		internal readonly List<string> ClassPath = new List<string>();

		public BridgeSetup(bool addBridgeClassPath)
		{
		}

		public bool Verbose { get; set; }

		public string JavaHome { get; set; }

		public void AddAllJarsClassPath(string folder)
		{
			ClassPath.AddRange(Directory.GetFiles(folder, "*.jar"));
		}

		public void AddClassPath(string path)
		{
			if (path != null) ClassPath.Add(path);
		}
	}

	public static class Bridge
	{
		internal static readonly Dictionary<string, Type> JavaClasses = new Dictionary<string, Type>();
		internal static readonly Dictionary<string, Type> Proxies = new Dictionary<string, Type>();

		public static void CreateJVM(BridgeSetup setup)
		{
			if (setup.ClassPath.Any(path => Path.GetFileName(path) == "sapdbc.jar" && File.Exists(path)))
				foreach (var javaClass in JavaSide.DbmClientClasses.All) JavaClasses[javaClass.Key] = javaClass.Value;
			JNIEnv.ThreadEnv = new JNIEnv(setup.Verbose);
		}

		/// <summary>Binds each proxy of the assembly to its Java class and runs its InitJNI.</summary>
		public static void RegisterAssembly(Assembly assembly)
		{
			var env = JNIEnv.ThreadEnv;
			foreach (var type in assembly.GetTypes())
			{
				var proxyOf = type.GetCustomAttribute<JavaProxyAttribute>();
				string javaName;
				if (proxyOf != null) javaName = proxyOf.Interface.FullName;
				else if (type.IsDefined(typeof(JavaClassAttribute))) javaName = type.FullName;
				else continue;
				if (!JavaClasses.TryGetValue(javaName, out var javaClass))
					throw new TypeLoadException("java.lang.NoClassDefFoundError: " + javaName);
				Proxies[javaName] = type;
				type.GetMethod("InitJNI", BindingFlags.Static | BindingFlags.NonPublic)
					.Invoke(null, new object[] { env, new java.lang.Class(javaName, javaClass) });
			}
		}
	}
}
