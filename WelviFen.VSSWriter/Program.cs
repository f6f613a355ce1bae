using System;
using System.Linq;
using System.ServiceProcess;
using WindowsHost;

namespace LORSAVIA.MaxDb.Vss.Writer
{
    /// <summary>
    /// The writer service of one database: "install -instance:DB" and "uninstall -instance:DB"
    /// register and remove the service WelviFen.VssWriter$DB; "-instance:DB" alone runs it.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var instance = args.Where(arg => arg.StartsWith("-instance:")).Select(arg => arg.Substring("-instance:".Length)).FirstOrDefault();
            if (string.IsNullOrWhiteSpace(instance))
            {
                Console.Error.WriteLine("usage: WelviFen.VSSWriter [install|uninstall] -instance:<database>");
                return -1;
            }
            var serviceName = "WelviFen.VssWriter$" + instance;
            switch (args[0])
            {
                case "install":
                    ServiceControlManager.Install(serviceName, $"\"{Environment.ProcessPath}\" -instance:{instance}");
                    break;
                case "uninstall":
                    ServiceControlManager.Uninstall(serviceName);
                    break;
                default:
                    ServiceBase.Run(new WriterService(instance) { ServiceName = serviceName });
                    break;
            }
            return 0;
        }
    }
}
