// Stand-in for the Windows Installer host and its custom action library
// (WixToolset.Dtf.WindowsInstaller): Session with its log and properties, CustomActionAttribute and
// ActionResult. As a program it does the host's part of running one custom action:
//   dotnet WixToolset.Dtf.WindowsInstaller.dll <custom action assembly> <action name> [NAME=value]...
// It prints the session log and the result; the exit code is 0 for Success.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace WixToolset.Dtf.WindowsInstaller
{
    public enum ActionResult
    {
        Success,
        UserExit,
        Failure,
        Suspend,
        NotExecuted,
        SkipRemainingActions
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CustomActionAttribute : Attribute
    {
    }

    public class Session
    {
        private readonly Dictionary<string, string> _properties;

        public Session(Dictionary<string, string> properties)
        {
            _properties = properties;
        }

        public string this[string property]
        {
            get => _properties.TryGetValue(property, out var value) ? value : string.Empty;
            set => _properties[property] = value;
        }

        public void Log(string message)
        {
            Console.WriteLine(message);
        }

        internal static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: WixToolset.Dtf.WindowsInstaller <assembly> <custom action> [NAME=value]...");
                return 2;
            }
            var action = Assembly.LoadFrom(args[0]).GetTypes().SelectMany(type => type.GetMethods(BindingFlags.Public | BindingFlags.Static))
                .SingleOrDefault(method => method.Name == args[1] && method.IsDefined(typeof(CustomActionAttribute)));
            if (action == null)
            {
                Console.Error.WriteLine($"custom action {args[1]} not found");
                return 2;
            }
            var session = new Session(args.Skip(2).Select(arg => arg.Split('=', 2)).ToDictionary(pair => pair[0], pair => pair.Length > 1 ? pair[1] : string.Empty));
            var result = (ActionResult)action.Invoke(null, new object[] { session });
            Console.WriteLine($"{args[1]}: {result}");
            return result == ActionResult.Success ? 0 : 1;
        }
    }
}
