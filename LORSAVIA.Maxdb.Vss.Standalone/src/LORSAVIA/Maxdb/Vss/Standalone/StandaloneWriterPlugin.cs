/*
 * Registers the standalone writer's services in a SimpleInjector container: three session services
 * as singletons shared by all handlers, plus every ICommandHandler implementation in this
 * assembly.
 */
using System.Reflection;
using SimpleInjector;
using LORSAVIA.MaxDb.Vss;

namespace LORSAVIA.Maxdb.Vss.Standalone
{
    public class StandaloneWriterPlugin : IPlugin
    {
        public void Bootstrap(Container container)
        {
            container.RegisterSingleton<IAuthenticatedSessionSource, AuthenticatedSessionProvider>();
            container.RegisterSingleton<IVssBackupSessionManager, VssBackupSessionManager>();
            container.RegisterSingleton<IVssRestoreSessionManager, RestoreSessionManager>();
            container.Register(typeof(ICommandHandler<>), new[] { Assembly.GetAssembly(typeof(StandaloneWriterPlugin)) });
        }
    }
}
