using Microsoft.Win32;
using System;
using System.Configuration;
using System.IO;
using LORSAVIA.MaxDb.Dbm.Configuration;

namespace LORSAVIA.MaxDb.Dbm
{
    public class JavaBridgeSetup : IJavaBridgeSetup
    {
        /// <summary>
        /// Gets or sets the java home path.
        /// </summary>
        /// <value>The java home path.</value>
        public string JavaHome { get; set; }

        /// <summary>
        /// If the Verbose is enabled, a lot information is printed to the console.
        /// </summary>
        /// <value>
        /// <c>true</c> if verbose; otherwise, <c>false</c>.
        /// </value>
        public bool Verbose { get; set; }

        /// <summary>
        /// Gets or sets the db client jar.
        /// </summary>
        /// <value>The DB client path.</value>
        public string DbClientPath { get; set; }

        /// <summary>
        /// Gets the java installation path.
        /// </summary>
        /// <returns></returns>
        public static string GetJavaInstallationPath()
        {
            //Checking environment variable first.
            var environmentPath = Environment.GetEnvironmentVariable("JAVA_HOME");
            if (!string.IsNullOrEmpty(environmentPath))
                return environmentPath;

            // Only the 64-bit registry view is read, so a runtime registered only in the 32-bit
            // view is not found.
            using (var key = RegistryKey
                                 .OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                                 .OpenSubKey(@"SOFTWARE\JavaSoft\Java Runtime Environment\"))
            {
                if (key == null)
                    return null;

                // Throws if the key exists but has no CurrentVersion value, because ToString is
                // called on null.
                var currentVersion = key.GetValue("CurrentVersion").ToString();

                using (var home = key.OpenSubKey(currentVersion))
                    return home?.GetValue("JavaHome").ToString();
            }
        }
    }

    /// <summary>
    /// Resolves the client path and Java home from the application configuration, falling back to
    /// JAVA_HOME or the registry.
    /// </summary>
    public class JavaBridgeSetupByConfiguration : JavaBridgeSetup
    {
        public static JavaBridgeSetup DefaultConfiguration { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="JavaBridgeSetupByConfiguration"/> class.
        /// </summary>
        /// <param name="userLevel">The user level.</param>
        public JavaBridgeSetupByConfiguration(ConfigurationUserLevel userLevel = ConfigurationUserLevel.None)
            : this(ConfigurationManager.OpenExeConfiguration(userLevel))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JavaBridgeSetupByConfiguration"/> class.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        public JavaBridgeSetupByConfiguration(System.Configuration.Configuration configuration)
        {
            var section = DbmConnectorSection.Get.Section(configuration);

            // Overwrites the static DefaultConfiguration on each construction; the client jar is
            // looked up relative to the current directory.
            DefaultConfiguration = new JavaBridgeSetup { JavaHome = JavaBridgeSetup.GetJavaInstallationPath(), DbClientPath = File.Exists("sapdbc.jar") ? "sapdbc.jar" : null };

            // A missing section or an unresolved lookup falls back to the default client path,
            // which may itself be null.
            DbClientPath = section?.ClientLookup.FindClientPath();
            if (DbClientPath == null)
                DbClientPath = DefaultConfiguration.DbClientPath;

            // if a fixed java home path is set, use it.
            if (!string.IsNullOrWhiteSpace(section?.JavaHome))
            {
				// Set (temporary) the bin Path that could be set as binPath variable.
                var binPath = Environment.GetEnvironmentVariable("binPath");
                // Lets a configured JavaHome such as %binPath%\jre resolve relative to the
                // application folder; the previous value is restored right after.
                Environment.SetEnvironmentVariable("binPath", AppDomain.CurrentDomain.BaseDirectory);

				var javaHome = Environment.ExpandEnvironmentVariables(section.JavaHome);
		
				Environment.SetEnvironmentVariable("binPath", binPath);

                // A configured path that does not exist falls back to the detected installation
                // instead of failing.
                if (!Directory.Exists(javaHome))
                    JavaHome = DefaultConfiguration.JavaHome;
                else
                    JavaHome = javaHome;
            }
            else
            {
                JavaHome = DefaultConfiguration.JavaHome;
            }
        }
    }
}
