// Stand-in for the Windows Installer host and its custom action library
// (WixToolset.Dtf.WindowsInstaller): Session with its log and properties, CustomActionAttribute and
// ActionResult. As a program it does the host's part of running custom actions, in one process and
// in the given order, until one does not succeed:
//   dotnet WixToolset.Dtf.WindowsInstaller.dll <custom action assembly> <action name>... [NAME=value]...
// It prints the session log and each result; the exit code is 0 when all succeed.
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
                Console.Error.WriteLine("usage: WixToolset.Dtf.WindowsInstaller <assembly> <custom action>... [NAME=value]...");
                return 2;
            }
            var methods = Assembly.LoadFrom(args[0]).GetTypes().SelectMany(type => type.GetMethods(BindingFlags.Public | BindingFlags.Static))
                .Where(method => method.IsDefined(typeof(CustomActionAttribute))).ToList();
            var session = new Session(args.Skip(1).Where(arg => arg.Contains('=')).Select(arg => arg.Split('=', 2)).ToDictionary(pair => pair[0], pair => pair[1]));
            foreach (var name in args.Skip(1).Where(arg => !arg.Contains('=')))
            {
                var action = methods.SingleOrDefault(method => method.Name == name);
                if (action == null)
                {
                    Console.Error.WriteLine($"custom action {name} not found");
                    return 2;
                }
                var result = (ActionResult)action.Invoke(null, new object[] { session });
                Console.WriteLine($"{name}: {result}");
                if (result != ActionResult.Success) return 1;
            }
            return 0;
        }
    }
}
