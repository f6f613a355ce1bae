/*
 * Base command that holds the options every command shares and fills them through the command-line
 * parser's attributes.
 */
using System.Collections.Generic;
using System.ComponentModel;
using CommandLineParser;
using CommandLineParser.Arguments;

namespace LORSAVIA.MaxDb.Vss.Commands
{
    internal class ConsoleCommand
    {
        [ValueArgument(typeof (string), 'd', "dbname", Description = "DatabaseName")]
        public string DatabaseName { get; set; }

        [SwitchArgument("debug", false, Description = "Enable debug mode")]
        public bool DebugMode { get; set; }

        public int ExitCode { get; set; }
        protected List<Argument> Arguments { get; private set; } 

        /// <summary>
        /// Null arguments count as success without parsing and leave Arguments unset. Otherwise the
        /// parser reads the attributes of the runtime type, so a subclass's own options are filled
        /// as well.
        /// </summary>
        protected internal virtual bool ParseArguments(string[] arguments)
        {
            if (arguments == null)
            {
                return true;
            }

            var parser = new CommandLineParser.CommandLineParser();
            parser.ExtractArgumentAttributes(this);
            parser.ParseCommandLine(arguments);

            Arguments = parser.Arguments;

            return parser.ParsingSucceeded;
        }
    }
}
