// Stand-in for the command-line parser library whose attributes the configuration tool's commands
// (009) carry; NuGet does not serve it. Only the members the commands call: value, switch and
// enumerated value arguments by short (-d) or long (--dbname) name, bound to the properties that
// carry the attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CommandLineParser.Arguments;

namespace CommandLineParser.Arguments
{
    [AttributeUsage(AttributeTargets.Property)]
    public abstract class ArgumentAttribute : Attribute
    {
        protected ArgumentAttribute(char? shortName, string longName)
        {
            ShortName = shortName;
            LongName = longName;
        }

        public char? ShortName { get; }

        public string LongName { get; }

        public string Description { get; set; }

        public bool Optional { get; set; } = true;

        public bool ValueOptional { get; set; }

        internal virtual bool TakesValue => true;

        internal virtual object Convert(string value, Type type) => value;
    }

    public class ValueArgumentAttribute : ArgumentAttribute
    {
        public ValueArgumentAttribute(Type valueType, char shortName, string longName) : base(shortName, longName) { }
    }

    public class EnumeratedValueArgumentAttribute : ValueArgumentAttribute
    {
        public EnumeratedValueArgumentAttribute(Type valueType, char shortName, string longName) : base(valueType, shortName, longName) { }

        /// <summary>The values allowed, separated by ';'.</summary>
        public string AllowedValues { get; set; }

        internal override object Convert(string value, Type type)
        {
            if (AllowedValues != null && !AllowedValues.Split(';').Contains(value))
                throw new FormatException($"value '{value}' is not one of {AllowedValues}");
            return type.IsEnum ? Enum.Parse(type, value) : value;
        }
    }

    public class SwitchArgumentAttribute : ArgumentAttribute
    {
        public SwitchArgumentAttribute(char shortName, bool defaultValue) : base(shortName, null) { }

        public SwitchArgumentAttribute(string longName, bool defaultValue) : base(null, longName) { }

        internal override bool TakesValue => false;
    }

    /// <summary>An argument bound to a property of the object whose attributes were extracted.</summary>
    public class Argument
    {
        internal Argument(ArgumentAttribute attribute, PropertyInfo property, object target)
        {
            Attribute = attribute;
            Property = property;
            Target = target;
        }

        internal ArgumentAttribute Attribute { get; }

        internal PropertyInfo Property { get; }

        internal object Target { get; }

        public char? ShortName => Attribute.ShortName;

        public string LongName => Attribute.LongName;

        public bool Parsed { get; internal set; }
    }
}

namespace CommandLineParser
{
    public class CommandLineParser
    {
        public List<Argument> Arguments { get; } = new List<Argument>();

        public bool ParsingSucceeded { get; private set; }

        public void ExtractArgumentAttributes(object target)
        {
            foreach (var property in target.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var attribute = property.GetCustomAttribute<ArgumentAttribute>();
                if (attribute != null) Arguments.Add(new Argument(attribute, property, target));
            }
        }

        /// <summary>Sets the properties from the arguments; an error is printed and fails the parse.</summary>
        public void ParseCommandLine(string[] args)
        {
            try
            {
                for (var i = 0; i < args.Length; i++)
                {
                    var name = args[i];
                    var argument = Arguments.FirstOrDefault(a => name.StartsWith("--") ? a.LongName == name.Substring(2) : name.Length == 2 && name[0] == '-' && a.ShortName == name[1])
                        ?? throw new FormatException($"unknown argument '{name}'");
                    if (!argument.Attribute.TakesValue)
                        argument.Property.SetValue(argument.Target, true);
                    else if (i + 1 < args.Length && !args[i + 1].StartsWith("-"))
                        argument.Property.SetValue(argument.Target, argument.Attribute.Convert(args[++i], argument.Property.PropertyType));
                    else if (!argument.Attribute.ValueOptional)
                        throw new FormatException($"argument '{name}' needs a value");
                    argument.Parsed = true;
                }
                var missing = Arguments.FirstOrDefault(a => !a.Attribute.Optional && !a.Parsed);
                if (missing != null) throw new FormatException($"argument '{missing.LongName ?? "-" + missing.ShortName}' is missing");
                ParsingSucceeded = true;
            }
            catch (FormatException ex)
            {
                Console.Error.WriteLine(ex.Message);
                ParsingSucceeded = false;
            }
        }
    }
}
