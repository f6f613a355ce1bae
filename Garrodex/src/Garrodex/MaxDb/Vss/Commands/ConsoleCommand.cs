using System.Collections.Generic;
using CommandLineParser;
using CommandLineParser.Arguments;

namespace Garrodex.MaxDb.Vss.Commands
{
    internal class ConsoleCommand
    {
        [ValueArgument(typeof(string), 'd', "dbname", Description = "DatabaseName")]
        public string DatabaseName { get; set; }

        [SwitchArgument("noDbValidation", false, Description = "do not validate database name")]
        public bool NoDbValidation { get; set; }

        [SwitchArgument("debug", false, Description = "Enable debug mode")]
        public bool DebugMode { get; set; }

        /// <summary>
        /// Gets or sets the result code which will be returned by welvifeni process
        /// </summary>
        public int ExitCode { get; set; }

        /// <summary>
        /// Gets the list of arguments found in the command line.
        /// </summary>
        protected List<Argument> Arguments { get; private set; }

        /// <summary>
        /// Parses console command arguments.
        /// </summary>
        /// <param name="arguments">A list of arguments</param>
        /// <returns>True if the parsing was successful, otherwise false.</returns>
        protected internal virtual bool ParseArguments(string[] arguments)
        {
            // A null array counts as success without parsing, so Arguments stays null and every
            // option keeps its default value.
            if (arguments == null)
                return true;

            var parser = new CommandLineParser.CommandLineParser();
            // The parser reads the argument attributes declared on this instance, including those
            // added by a derived command, and writes the parsed values back into its properties.
            parser.ExtractArgumentAttributes(this);
            parser.ParseCommandLine(arguments);
            Arguments = parser.Arguments;
            // Arguments is assigned even when parsing fails, so callers can still inspect what was
            // recognized.
            return parser.ParsingSucceeded;
        }
    }
}
